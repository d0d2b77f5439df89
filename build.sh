#!/usr/bin/env bash
# Builds every part into bin/. "bash build.sh test" then runs the tests inside a private network namespace
# (tests/run.sh), where "bash build.sh test -class Tests.MetricTests" passes the options on to the xunit runner.
set -e
cd "$(dirname "$0")"
dotnet build DRASANOR.slnx -nologo -v q
chmod +x bin/*.exe
gcc -shared -fPIC -o bin/psapi.dll stubs/psapi/psapi.c
gcc -shared -fPIC -o bin/user32.dll stubs/user32/user32.c -lX11 -lXss
gcc -o bin/explorer stubs/explorer/explorer.c
mkdir -p bin/stun_client && cp stubs/stun_client/stunclient.exe bin/stun_client/
if [ "$1" = test ]; then
  unshare --net --mount bash tests/run.sh "${@:2}"
fi
