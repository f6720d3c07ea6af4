#!/bin/bash
# Builds everything and runs all tests under Mono, one at a time, against the device stand-ins
# (see ../run.sh); ends with the line "N passed, N failed".
cd "$(dirname "$0")/.."
export BURN_DEVICE_FLASHED=${BURN_DEVICE_FLASHED:-$PWD/tests/bin/flashed.ecy}
export BURN_DEVICE_FIRMWARE=GR3A0100
rm -f tests/bin/results.xml
./run.sh mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
    tests/bin/Debug/net48/Burn.Tests.dll -parallel none -xml tests/bin/results.xml "$@"
code=$?
count() { grep -o " $1=\"[0-9]*\"" tests/bin/results.xml 2>/dev/null | head -1 | tr -dc 0-9; }
passed=$(count passed); failed=$(count failed); errors=$(count errors)
echo "${passed:-0} passed, $((${failed:-0} + ${errors:-0})) failed"
exit $code
