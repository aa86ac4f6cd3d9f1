#!/usr/bin/env bash
# Builds everything (program, stand-ins, tests) and runs the tests on Linux.
# The pty shim lets SerialPort raise DTR/RTS on the controller stand-in's pseudo-terminal.
set -euo pipefail
cd "$(dirname "$0")"
mkdir -p artifacts
gcc -shared -fPIC -O2 -o artifacts/libptyshim.so stubs/ptyshim/ptyshim.c -ldl
dotnet build FireBird_Config_Tool.sln
LD_PRELOAD="$PWD/artifacts/libptyshim.so" dotnet test FireBird_Config_Tool.sln --no-build 2>&1 | tee artifacts/test.log
sed -nE 's/.*Failed: *([0-9]+), Passed: *([0-9]+).*/\2 passed, \1 failed/p' artifacts/test.log | tail -1
