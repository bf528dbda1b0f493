#!/usr/bin/env bash
# Starts the server stand-in in the background (unless one already answers on the port; it keeps
# running, with its state, when the host quits; its log lines go to server.log) and the phone host
# in this terminal.
# Host settings go after the script: ./start.sh --Latitude 40.73 --LocationPermission Denied
set -euo pipefail
cd "$(dirname "$0")"
port="${PORT:-5080}"
for project in stubs/Server stubs/Host; do
  out=$(dotnet build "$project" -nologo -v q 2>&1) || { echo "$out"; exit 1; }
done
if ! (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; then
  nohup dotnet stubs/Server/bin/Debug/net10.0/Server.dll --Port "$port" > server.log 2>&1 &
  until (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; do sleep 0.3; done
fi
exec dotnet stubs/Host/bin/Debug/net10.0/Host.dll --ServerUrl "http://127.0.0.1:$port" "$@"
