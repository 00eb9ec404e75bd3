#!/bin/bash
# Two Players against the room server on this machine (stubs/RoomServer): the first runs HOST_SCRIPT; once the
# server's log shows its room, the second runs GUEST_SCRIPT, where a line "!code" types the room's code on the
# join page's numpad. Each Player has its own data folder (PLAYER1_DATA, PLAYER2_DATA) and Steam user.
# Usage: stubs/Player/two-players.sh HOST_SCRIPT GUEST_SCRIPT   (logs: player1.log, player2.log, server.log in $LOGS;
# a line written to $LOGS/server.in reaches the server, e.g. "drop ROOM 2" drops the guest's connection)
# LOUNGE=1: two visitors of the lounge (the Players start with --lounge, not -nonvr; "!code" presses the lounge's digit buttons).
set -e
cd "$(dirname "$0")/../.."
LOGS=${LOGS:-.}
export PHOTON_SERVER=${PHOTON_SERVER:-127.0.0.1:5055}
MODE=-nonvr; DIGIT=Numpad
if [ -n "$LOUNGE" ]; then MODE=--lounge; DIGIT=AddNumberButton; fi
dotnet build stubs/Player/Player.csproj -v q -nologo >/dev/null
dotnet build stubs/RoomServer/RoomServer.csproj -v q -nologo >/dev/null
bin() { ls "${BUILD_ROOT:-stubs}"/$1/bin/Debug/net10.0/$1.dll 2>/dev/null || ls stubs/$1/bin/Debug/net10.0/$1.dll; }
rm -f "$LOGS/server.in"; mkfifo "$LOGS/server.in"
tail -f "$LOGS/server.in" | dotnet "$(bin RoomServer)" > "$LOGS/server.log" 2>&1 & SERVER=$!
trap 'kill $SERVER $(jobs -p) 2>/dev/null' EXIT
sleep 1
GAME_PERSISTENT_DATA_PATH=$PLAYER1_DATA STEAM_USER_ID=76561197960265729 STEAM_USER_NAME=Host \
  dotnet "$(bin Player)" $MODE --realtime $PLAYER_ARGS < "$1" > "$LOGS/player1.log" 2>&1 & HOST=$!
for i in $(seq 1 120); do grep -q "created" "$LOGS/server.log" && break; sleep 1; done
CODE=$(grep -o "room '[0-9]*' created" "$LOGS/server.log" | head -1 | grep -o "[0-9][0-9]*")
echo "room code: $CODE"
while read -r line; do
  if [ "$line" = "!code" ]; then for d in $(echo "$CODE" | grep -o .); do echo "!click $DIGIT$d"; done; else echo "$line"; fi
done < "$2" | GAME_PERSISTENT_DATA_PATH=$PLAYER2_DATA STEAM_USER_ID=76561197960265730 STEAM_USER_NAME=Guest \
  dotnet "$(bin Player)" $MODE --realtime $PLAYER_ARGS > "$LOGS/player2.log" 2>&1
wait $HOST
