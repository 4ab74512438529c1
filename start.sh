#!/usr/bin/env bash
# Starts NamazVaktiApp with its stand-ins: builds it, starts the stand-in server from stubs/
# (prayer times, weather, version.json, recitation CDN) and Xvfb when no display is set, and
# runs the program under Mono with the NAMAZVAKTI_* settings pointing at the server, sound going
# to the ALSA file stand-in (.run/alsa.raw) and a HOME of its own (.run/home).
set -u
root=$(cd "$(dirname "$0")" && pwd)
cd "$root"

dotnet build src/NamazVaktiApp.csproj -c Release -nologo -v q || exit 1

port=${STUB_PORT:-5087}
logs="$root/.run"
mkdir -p "$logs/home"
export HOME="$logs/home"
. stubs/stand-ins.sh
trap 'kill $stub $xvfb 2>/dev/null' EXIT

mono src/bin/Release/net48/NamazVaktiApp.exe
