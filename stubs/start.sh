#!/bin/bash
# Start command for running DeviceManager here against the stand-ins instead of real hardware:
# devsim.py (host controller, loaders, RS-485 bus, /dev/ttyUSB0) and modemshim.so (modem lines).
#
#     bash stubs/start.sh [-etrue] [-l | -lu]
#
# Builds the program and the shim when needed, starts Xvfb when there is no DISPLAY, and puts
# devsim.py and the program into two network namespaces joined only by a veth pair, so that no
# datagram leaves this machine. Everything it started is stopped when the program exits.
# Needs root. DM_TTY: where the serial line is linked (/dev/ttyUSB0). DEVSIM_IMAGES: folder for the images the loaders receive (/tmp/devsim-images);
# the stand-in's output goes to DEVSIM_LOG (/tmp/devsim.log).
set -e
ROOT=$(cd "$(dirname "$0")/.." && pwd)
EXE=$ROOT/src/bin/Debug/net48/DeviceManager.exe
SHIM=$ROOT/stubs/bin/modemshim.so
TTY=${DM_TTY:-/dev/ttyUSB0}
NS_DEV=dm-dev-$$ NS_APP=dm-app-$$
PIDS=()

[ "$(id -u)" = 0 ] || { echo "start.sh: needs root (network namespaces)" >&2; exit 1; }

# Build when the program is missing or older than a source file
if [ ! -f "$EXE" ] || [ -n "$(find "$ROOT/src" "$ROOT/stubs/System.Deployment" -newer "$EXE" -type f \
        -not -path '*/bin/*' -not -path '*/obj/*' -print -quit)" ]; then
    (cd "$ROOT/src" && dotnet build DeviceManager.csproj)
fi
if [ ! -f "$SHIM" ] || [ "$ROOT/stubs/modemshim.c" -nt "$SHIM" ]; then
    mkdir -p "$(dirname "$SHIM")"
    gcc -shared -fPIC -O2 -o "$SHIM" "$ROOT/stubs/modemshim.c" -ldl
fi

cleanup() {
    trap - EXIT INT TERM
    PIDS+=($(ip netns pids "$NS_APP" 2>/dev/null))
    for pid in "${PIDS[@]}"; do kill "$pid" 2>/dev/null || true; done
    for pid in "${PIDS[@]}"; do wait "$pid" 2>/dev/null || true; done
    ip netns del "$NS_APP" 2>/dev/null || true
    ip netns del "$NS_DEV" 2>/dev/null || true
}
trap cleanup EXIT
trap 'exit 130' INT TERM

if [ -z "$DISPLAY" ]; then
    n=99
    while [ -e /tmp/.X$n-lock ] || [ -e /tmp/.X11-unix/X$n ]; do n=$((n + 1)); done
    Xvfb :$n -screen 0 1280x1024x24 -nolisten tcp >/dev/null 2>&1 &
    PIDS+=($!)
    for _ in $(seq 50); do [ -e /tmp/.X11-unix/X$n ] && break; sleep 0.1; done
    export DISPLAY=:$n
    echo "start.sh: Xvfb on $DISPLAY"
fi

# Two namespaces, one veth pair between them, addresses on that pair only, no routes out
ip netns add "$NS_DEV"
ip netns add "$NS_APP"
ip -n "$NS_DEV" link add veth-dev type veth peer name veth-app netns "$NS_APP"
ip -n "$NS_DEV" addr add 10.77.0.2/24 dev veth-dev
ip -n "$NS_APP" addr add 10.77.0.1/24 dev veth-app
ip -n "$NS_DEV" link set lo up
ip -n "$NS_DEV" link set veth-dev up
ip -n "$NS_APP" link set lo up
ip -n "$NS_APP" link set veth-app up

ip netns exec "$NS_DEV" python3 "$ROOT/stubs/devsim.py" --tty "$TTY" --ip 10.77.0.2 \
    --images "${DEVSIM_IMAGES:-/tmp/devsim-images}" >"${DEVSIM_LOG:-/tmp/devsim.log}" 2>&1 &
PIDS+=($!)
for _ in $(seq 50); do [ -e "$TTY" ] && break; sleep 0.1; done
[ -e "$TTY" ] || { echo "start.sh: devsim.py did not start, see ${DEVSIM_LOG:-/tmp/devsim.log}" >&2; exit 1; }

ip netns exec "$NS_APP" env MONO_IOMAP=all LD_PRELOAD="$SHIM" DISPLAY="$DISPLAY" mono "$EXE" "$@" &
PIDS+=($!)
wait $! || true
# Application.Restart (language menu) starts a new copy in the same namespace: wait for it too
while [ -n "$(ip netns pids "$NS_APP")" ]; do sleep 1; done
