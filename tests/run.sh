#!/usr/bin/env bash
# Runs inside "unshare --net --mount": loopback, the servers the tests need, then the xunit console runner.
set -e
cd "$(dirname "$0")"
ip link set lo up
tmp=$(mktemp -d)
trap 'kill $(jobs -p) 2>/dev/null; rm -rf "$tmp"' EXIT
Xvfb :97 -nolisten tcp >/dev/null 2>&1 &
export DISPLAY=:97
runner=$(dotnet nuget locals global-packages -l | sed 's/^[^:]*: //')/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
mono "$runner" bin/Tests.dll -noshadow -parallel none
