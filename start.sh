#!/usr/bin/env bash
# Builds the solution, starts the stand-ins of the payment manager and of the back office, then
# runs the program from its output folder inside a virtual display.
set -eu
cd "$(dirname "$0")"
bash build.sh
stubs/NorlavikGpPlus/bin/Debug/net10.0/NorlavikGpPlus < /dev/null &
stubs/TagOne/bin/Debug/net10.0/TagOne &
trap 'kill $(jobs -p) 2>/dev/null' EXIT
cd GalreTor.TEF.WebApi/bin/Debug/net48
MONO_IOMAP=all xvfb-run -a mono GalreTor.TEF.WebApi.exe
