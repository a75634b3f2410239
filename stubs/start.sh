#!/usr/bin/env bash
# Starts the game: the server stand-in (gate on 127.0.0.1:8106, connector on 127.0.0.1:3010) and the
# player stand-in together. Arguments go to the player: --account NAME [--data DIR]; a first
# --guide-step N goes to the server: new accounts start at that step of the guide (1000: in the city).
server_args=()
if [ "$1" = "--guide-step" ]; then server_args=(--guide-step "$2"); shift 2; fi
set -e
cd "$(dirname "$0")/.."
dotnet build stubs/GameServer/GameServer.csproj -v q -nologo > /dev/null
dotnet build stubs/Player/Player.csproj -v q -nologo > /dev/null
dotnet stubs/GameServer/bin/Debug/net10.0/GameServer.dll --gate-port 8106 --port 3010 "${server_args[@]}" < /dev/null &
server=$!
trap 'kill $server 2>/dev/null' EXIT
sleep 1
dotnet stubs/Player/bin/Debug/net10.0/UnityPlayer.dll --gate http://127.0.0.1:8106/ "$@"
