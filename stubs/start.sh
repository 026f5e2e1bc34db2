#!/usr/bin/env bash
# Starts the web service stand-in and the device with the app pointed at it (SPEEDKOP_SERVICE).
# Usage: bash stubs/start.sh [app data folder] [--refuse-tokens] [--drop-posts]; the device then reads commands from stdin.
set -e
cd "$(dirname "$0")/.."
port=${SPEEDKOP_PORT:-5080}
dotnet build stubs/Device/Device.csproj -nologo -v q >/dev/null
dotnet build stubs/WebService/WebService.csproj -nologo -v q >/dev/null
data=.device-data
flags=
for arg in "$@"; do case $arg in --*) flags="$flags $arg";; *) data=$arg;; esac; done
dotnet stubs/WebService/bin/Debug/net10.0/WebService.dll "$port" $flags &
service=$!
trap 'kill $service' EXIT
for i in $(seq 100); do (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null && break; sleep 0.1; done
SPEEDKOP_SERVICE="http://127.0.0.1:$port/" dotnet stubs/Device/bin/Debug/net10.0/Device.dll "$data"
