#!/bin/bash
# Builds the program and the tests, then runs the tests under Mono and Xvfb inside a network
# namespace that has only its loopback: FormDevices broadcasts on every interface it sees, and no
# datagram of a test may reach the machine's network. Needs root (ip netns).
# The serial-port test gets the stand-in's RS-485 bus on a pseudo-terminal, linked as the first
# free /dev/ttyUSBn and named in DM_TTY; devsim.py runs in a namespace of its own, and
# stubs/modemshim.c is preloaded as stubs/start.sh does.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build tests/DeviceManager.Tests/DeviceManager.Tests.csproj
mkdir -p stubs/bin
gcc -shared -fPIC -O2 -o stubs/bin/modemshim.so stubs/modemshim.c -ldl
n=0
while [ -e /dev/ttyUSB$n ] || [ -L /dev/ttyUSB$n ]; do n=$((n + 1)); done
tty=/dev/ttyUSB$n
ns=dmtest$$ nsdev=dmtestdev$$
tmp=$(mktemp -d)
sim=
cleanup() {
    [ -z "$sim" ] || { kill "$sim" 2>/dev/null; wait "$sim" 2>/dev/null; } || true
    ip netns del "$ns" 2>/dev/null || true
    ip netns del "$nsdev" 2>/dev/null || true
    rm -rf "$tmp"
}
trap cleanup EXIT
ip netns add "$ns"
ip netns add "$nsdev"
ip -n "$ns" link set lo up
ip -n "$nsdev" link set lo up
ip netns exec "$nsdev" python3 stubs/devsim.py --tty "$tty" --images "$tmp" >"$tmp/devsim.log" 2>&1 &
sim=$!
for _ in $(seq 50); do [ -e "$tty" ] && break; sleep 0.1; done
[ -e "$tty" ] || { cat "$tmp/devsim.log" >&2; exit 1; }
ip netns exec "$ns" env MONO_IOMAP=all DM_TTY="$tty" LD_PRELOAD="$PWD/stubs/bin/modemshim.so" xvfb-run -a \
    dotnet test tests/DeviceManager.Tests/DeviceManager.Tests.csproj --no-build "$@"
