#!/bin/bash
# Builds Burn, its tests and the device stand-ins, starts the RS232 device stand-in on a
# pseudo-terminal, then runs the given command (with none, Burn itself) with the stand-ins in
# place: BURN_PORT names the stand-in's port, LD_PRELOAD lets Mono open it, and Xvfb stands in
# for a display where there is none. The BURN_DEVICE_* settings (see README) pass on to both
# stand-ins.
set -e
cd "$(dirname "$0")"
dotnet build tests/Burn.Tests.csproj -nologo -v q
dotnet build stubs/PtyDevice.csproj -nologo -v q -o stubs/bin
gcc -shared -fPIC -o stubs/bin/ptyioctl.so stubs/ptyioctl.c -ldl
mono stubs/bin/PtyDevice.exe > stubs/bin/port &
device=$!
trap 'kill $device; rm -f "$BURN_PORT"' EXIT
for i in $(seq 50); do [ -s stubs/bin/port ] && break; sleep 0.2; done
export BURN_PORT=$(cat stubs/bin/port)
export LD_PRELOAD=$PWD/stubs/bin/ptyioctl.so
[ $# -gt 0 ] || set -- mono bin/Debug/net48/Burn.exe
if [ -n "$DISPLAY" ]; then "$@"; else xvfb-run -a "$@"; fi
