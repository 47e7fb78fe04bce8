#!/usr/bin/env bash
# Starts the clinic server stand-in on a free loopback port (log: stubs/ClinicServer.log, where the
# SMS codes appear) and the app's host in the foreground; stops the server when the host ends.
# Usage: bash stubs/run.sh [--app-id GUID] [--fingerprint | --face]
set -e
cd "$(dirname "$0")/.."
build() { local out; out=$(dotnet build "$1" -nologo -v q 2>&1) || { echo "$out" >&2; exit 1; }; }
build stubs/ClinicServer/ClinicServer.csproj
build stubs/Host/Host.csproj

PORT=$(python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1]); s.close()')
dotnet stubs/ClinicServer/bin/Debug/net10.0/ClinicServer.dll --urls "http://127.0.0.1:$PORT" > stubs/ClinicServer.log 2>&1 &
SERVER=$!
trap 'kill $SERVER 2>/dev/null || true; wait $SERVER 2>/dev/null || true' EXIT

until (echo > "/dev/tcp/127.0.0.1/$PORT") 2>/dev/null; do
    if ! kill -0 $SERVER 2>/dev/null; then
        echo "ClinicServer did not start, see stubs/ClinicServer.log" >&2
        exit 1
    fi
    sleep 0.2
done

BRIRIVO_API_URL="http://127.0.0.1:$PORT" dotnet stubs/Host/bin/Debug/net10.0/Bririvo.Host.dll "$@"
