#!/usr/bin/env bash
# Installs Mono and Xvfb from Debian's packages where they are missing, then builds the solution.
set -eu
cd "$(dirname "$0")"
if ! command -v mono >/dev/null || ! command -v xvfb-run >/dev/null; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-complete xvfb xauth
fi
dotnet build GalreTor.TEF.sln
