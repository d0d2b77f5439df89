#!/usr/bin/env bash
# Builds every part into bin/. "bash build.sh test" then runs the tests inside a private network namespace.
set -e
cd "$(dirname "$0")"
dotnet build DRASANOR.slnx -nologo -v q
chmod +x bin/*.exe
if [ "$1" = test ]; then
  unshare --net --mount bash tests/run.sh
fi
