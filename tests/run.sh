#!/usr/bin/env bash
# Runs inside "unshare --net --mount": loopback, the servers the tests need, then the xunit console runner.
set -e
cd "$(dirname "$0")"
ip link set lo up
tmp=$(mktemp -d)
trap 'kill $(jobs -p) 2>/dev/null; rm -rf "$tmp"' EXIT
Xvfb :97 -nolisten tcp >/dev/null 2>&1 &
export DISPLAY=:97
{ echo "data_path = \"$tmp\"; pidfile = \"$tmp/prosody.pid\""; cat prosody.cfg.lua; } > "$tmp/prosody.cfg.lua"
prosodyctl --config "$tmp/prosody.cfg.lua" register bob localhost bobpass
prosodyctl --config "$tmp/prosody.cfg.lua" register alice localhost alicepass
prosody --config "$tmp/prosody.cfg.lua" &
until (exec 3<>/dev/tcp/127.0.0.1/5222) 2>/dev/null; do sleep 0.2; done
runner=$(dotnet nuget locals global-packages -l | sed 's/^[^:]*: //')/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
export HOME="$tmp"  # Mono's registry (HKCU) for the tests
mono "$runner" bin/Tests.dll -noshadow -parallel none "$@"
