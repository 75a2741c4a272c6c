#!/usr/bin/env bash
# Starts the app on the device stand-in, its console on this terminal: builds, starts the web-services
# stand-in on 127.0.0.1:PORT, points VALRALOR_URLS at it, runs the example and stops the server at the end.
# Usage: ./start.sh [PORT]   (commands on standard input; see README)
set -eu
cd "$(dirname "$0")"
port=${1:-5080}
dotnet build ValraLor.sln -v q -nologo > /dev/null
dotnet stubs/server/bin/Debug/net10.0/ValraLor.Server.dll --urls "http://127.0.0.1:$port" &
server=$!
trap 'kill $server 2> /dev/null' EXIT
until (exec 3<> "/dev/tcp/127.0.0.1/$port") 2> /dev/null; do sleep 0.2; done
VALRALOR_URLS="http://127.0.0.1:$port/mb.geturls.php" dotnet example/bin/Debug/net10.0/Example.dll
