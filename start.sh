#!/bin/bash
# Starts the app on this machine: installs and starts the Face API's stand-in (stubs/face-api) in
# the background, waits until it listens, runs the host pointed at it and stops the server when
# the app quits.
set -e
cd "$(dirname "$0")"
port=${PORT:-5000}
(cd stubs/face-api && npm ci --no-audit --no-fund --loglevel=error)
PORT=$port node stubs/face-api/server.js &
server=$!
trap 'kill $server 2>/dev/null' EXIT
until (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null
do
    kill -0 $server
    sleep 0.5
done
FACE_API_ENDPOINT=http://127.0.0.1:$port dotnet run --project host
