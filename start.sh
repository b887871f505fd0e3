#!/usr/bin/env bash
# Starts the game: the server stand-in (stubs/Server) in the background and the host
# (stubs/Player, the console player) in the foreground; the server stops when the host ends.
# Arguments go to the host (a scene name to start from instead of "splash").
# The host reads commands from standard input: ./start.sh < commands.txt is a repeatable run.
# Standard output holds only the host's (Debug.Log lines and answers); builds and server go to
# standard error.
set -e
cd "$(dirname "$0")"
# The save folder (the game joins file names to it without a separator).
export UNITY_PERSISTENT_DATA_PATH="${UNITY_PERSISTENT_DATA_PATH:-$PWD/save/}"
dotnet build stubs/Server -v q -nologo >&2
dotnet build stubs/Player -v q -nologo >&2
set -m
dotnet run --no-build --project stubs/Server >&2 &
server=$!
trap 'kill -- -$server 2>/dev/null || true' EXIT
dotnet run --no-build --project stubs/Player -- "$@"
