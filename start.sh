#!/usr/bin/env bash
# Builds the program, starts the remote-service stand-in (stubs/remote_service.py), then the
# program with the given arguments, under Xvfb when no display is set.
set -e
cd "$(dirname "$0")"
dotnet build --nologo -v q
python3 stubs/remote_service.py &
stub=$!
trap 'kill $stub' EXIT
cd bin/Debug/net48
if [ -n "$DISPLAY" ]; then
    mono Midaro.ServiceConnector.exe "$@"
else
    xvfb-run -a mono Midaro.ServiceConnector.exe "$@"
fi
