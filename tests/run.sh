#!/usr/bin/env bash
# The test command: installs what is missing on a Debian machine with the .NET SDK, then builds
# the program and runs its tests under Mono.
set -e
cd "$(dirname "$0")/.."

need=""
dpkg -s mono-complete >/dev/null 2>&1 || need="$need mono-complete"
if [ -n "$need" ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y $need
fi

dotnet test tests/CaldeNex.Tests
