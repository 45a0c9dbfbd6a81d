#!/usr/bin/env bash
# Builds the installer, the stubs and the tests, starts the stand-in server and runs the tests
# under Mono against it. Needs a running PostgreSQL on localhost:5432 (see .ci/run).
set -euo pipefail
cd "$(dirname "$0")/.."

export INSTALLER_SERVER="${INSTALLER_SERVER:-http://127.0.0.1:5080}"
export MONO_IOMAP=all

dotnet build Installer.sln

dotnet stubs/Server/bin/Debug/net10.0/Server.dll --contentRoot "$PWD/stubs/Server" > "${TMPDIR:-/tmp}/installer-stand-in.log" 2>&1 &
server=$!
trap 'kill $server 2>/dev/null || true' EXIT

port="${INSTALLER_SERVER##*:}"
for _ in $(seq 60); do
    (exec 3<>"/dev/tcp/127.0.0.1/${port%%/*}") 2>/dev/null && break
    sleep 1
done

dotnet test tests/Installer.Tests --no-build
