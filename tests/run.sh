#!/usr/bin/env bash
# Runs inside "unshare --net --mount": loopback and a veth pair (169.254.9.1, 169.254.9.2) up, tests/hosts over
# /etc/hosts, the namespace's own sysfs over /sys (Mono reads each interface's state from /sys/class/net), Xvfb,
# Prosody (127.0.0.1:5222) and coturn (STUN on 3478 and 80), then the xunit console runner with the given options,
# or the given command from the project's root.
set -e
cd "$(dirname "$0")"
ip link set lo up
ip link add veth0 type veth peer name veth1
ip addr add 169.254.9.1/24 dev veth0
ip addr add 169.254.9.2/24 dev veth1
ip link set veth0 up
ip link set veth1 up
ip route add default dev veth0
mount --bind hosts /etc/hosts
mount -t sysfs sysfs /sys
export WOL_GUESS_BROADCAST=169.254.9.2  # wake-on-lan: the address WakeUpGuess sends to
tmp=$(mktemp -d)
trap 'kill $(jobs -p) 2>/dev/null; rm -rf "$tmp"' EXIT
Xvfb :97 -nolisten tcp >/dev/null 2>&1 &
export DISPLAY=:97
{ echo "data_path = \"$tmp\"; pidfile = \"$tmp/prosody.pid\""; cat prosody.cfg.lua; } > "$tmp/prosody.cfg.lua"
prosodyctl --config "$tmp/prosody.cfg.lua" register bob localhost bobpass
prosodyctl --config "$tmp/prosody.cfg.lua" register alice localhost alicepass
prosody --config "$tmp/prosody.cfg.lua" &
for port in 3478 80; do
  turnserver -n --stun-only --no-tls --no-dtls --no-cli --listening-ip=127.0.0.1 --listening-port=$port \
    --pidfile="$tmp/turn$port.pid" --log-file=stdout >/dev/null &
done
for port in 5222 3478 80; do
  until (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null; do sleep 0.2; done
done
runner=$(dotnet nuget locals global-packages -l | sed 's/^[^:]*: //')/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
export HOME="$tmp" MONO_REGISTRY_PATH="$tmp/registry"  # Mono's registry (HKCU, HKLM) for the tests
if [ $# -gt 0 ] && [ "${1#-}" = "$1" ]; then
  cd .. && "$@"
else
  mono "$runner" bin/Tests.dll -noshadow -parallel none "$@"
fi
