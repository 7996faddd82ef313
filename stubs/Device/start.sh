#!/usr/bin/env bash
# Starts the app on the phone stand-in (stubs/Device) against the lessons API stand-in serving
# the sample data; the device then reads commands from standard input, one a line.
set -e
cd "$(dirname "$0")/../.."
dotnet build stubs/ApiServer -nologo -v q > /dev/null
dotnet build stubs/Device -nologo -v q > /dev/null
port=${PORT:-5077}
dotnet stubs/ApiServer/bin/Debug/net10.0/ApiServer.dll stubs/ApiServer/sample --urls http://127.0.0.1:$port &
server=$!
trap 'kill $server' EXIT
until (echo > /dev/tcp/127.0.0.1/$port) 2> /dev/null; do sleep 0.2; done
VALROLIA_BASE_URL=http://127.0.0.1:$port dotnet stubs/Device/bin/Debug/net10.0/Device.dll
