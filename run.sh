#!/bin/bash
# Start command: builds, starts the game server stand-in on 127.0.0.1, runs the console host
# (stubs/UnityPlayer) for the given number of frames (default 600) or `--seconds N`, then stops
# the server. The server keeps its players in run/server_state.json, beside the client's
# run/PlayerPrefs.json, so that a returning player comes back at the next start.
set -e
cd "$(dirname "$0")"
PORT="${GAME_SERVER_PORT:-$(python3 -c 'import json;print(json.load(open("src/StreamingAssets/server_settings.json"))["port"])' 2>/dev/null || echo 8765)}"
export GAME_SERVER_PORT="$PORT"
dotnet build stubs/GameServer -v q -nologo
dotnet build stubs/UnityPlayer -v q -nologo
mkdir -p run
dotnet stubs/GameServer/bin/Debug/net10.0/GameServer.dll --port "$PORT" --state run/server_state.json > run/server.log 2>&1 &
SERVER=$!
trap 'kill $SERVER 2>/dev/null' EXIT
sleep 1
dotnet stubs/UnityPlayer/bin/Debug/net10.0/UnityPlayer.dll "${@:-600}"
