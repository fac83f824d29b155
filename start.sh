#!/usr/bin/env bash
# Runs the stand-in Talsalia server and the app on the stand-in phone together on 127.0.0.1.
#   ./start.sh [server options, e.g. --min-version 9.0]    then type commands ("help" lists them)
# TALSALIA_PORT (default 5080) moves the server; TALSALIA_SETTINGS names the app's settings file
# (a new path starts the app fresh); TALSALIA_POSITION is the phone's GPS fix (default: by City Hall
# of the seed's town).
set -euo pipefail
cd "$(dirname "$0")"
port=${TALSALIA_PORT:-5080}
export TALSALIA_POSITION=${TALSALIA_POSITION:-47.1005,19.4998}
dotnet build -v q -nologo stubs/TalsaliaServer/TalsaliaServer.csproj >&2
dotnet build -v q -nologo example/Example.csproj >&2
dotnet stubs/TalsaliaServer/bin/Debug/net10.0/TalsaliaServer.dll --port "$port" "$@" &
server=$!
trap 'kill $server 2>/dev/null' EXIT
until curl -sf "http://127.0.0.1:$port/healthcheck/mobile" >/dev/null; do
  kill -0 $server 2>/dev/null || exit 1
  sleep 0.3
done
dotnet example/bin/Debug/net10.0/TalsaliaExample.dll "http://127.0.0.1:$port/"
