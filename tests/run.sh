#!/usr/bin/env bash
# The test command: installs what is missing on a Debian machine with the .NET SDK, builds the
# stand-ins in stubs/, then builds the program and runs its tests under Mono.
set -e
cd "$(dirname "$0")/.."

need=""
dpkg -s mono-complete >/dev/null 2>&1 || need="$need mono-complete"
command -v socat >/dev/null || need="$need socat"
command -v gcc >/dev/null || need="$need gcc"
if [ -n "$need" ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y $need
fi

mkdir -p stubs/bin
gcc -shared -fPIC -O2 -o stubs/bin/libptyioctl.so stubs/ptyioctl.c -ldl
gcc -shared -fPIC -O2 -o stubs/bin/libsetupapi.so stubs/setupapi.c

LD_PRELOAD="$PWD/stubs/bin/libptyioctl.so" LD_LIBRARY_PATH="$PWD/stubs/bin${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}" MONO_IOMAP=all \
    dotnet test tests/CaldeNex.Tests
