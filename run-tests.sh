#!/usr/bin/env bash
# Builds the solution and runs the tests under Mono, inside a virtual display.
set -eu
cd "$(dirname "$0")"
bash build.sh
MONO_IOMAP=all xvfb-run -a dotnet test tests/GalreTor.TEF.Tests --no-build
