#!/bin/bash
# Builds the program and the tests, then runs the tests under Mono and Xvfb inside a network
# namespace that has only its loopback: FormDevices broadcasts on every interface it sees, and no
# datagram of a test may reach the machine's network. Needs root (ip netns).
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build tests/DeviceManager.Tests/DeviceManager.Tests.csproj
ns=dmtest$$
ip netns add "$ns"
trap 'ip netns del "$ns"' EXIT
ip -n "$ns" link set lo up
ip netns exec "$ns" env MONO_IOMAP=all xvfb-run -a \
    dotnet test tests/DeviceManager.Tests/DeviceManager.Tests.csproj --no-build "$@"
