#!/usr/bin/env bash
# Builds the solution and runs the tests under Mono, inside a virtual display.
set -eu
cd "$(dirname "$0")"
if ! command -v mono >/dev/null || ! command -v xvfb-run >/dev/null; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-complete xvfb xauth
fi
dotnet build GalreTor.TEF.sln
MONO_IOMAP=all xvfb-run -a dotnet test tests/GalreTor.TEF.Tests --no-build
