#!/usr/bin/env bash
# Starts NamazVaktiApp with its stand-ins: builds it, starts the stand-in server from stubs/
# (prayer times, weather, version.json, recitation CDN), Xvfb when no display is set, and runs
# the program under Mono with the NAMAZVAKTI_* settings pointing at the server, sound going to
# the ALSA file stand-in, and a HOME of its own (.run/home). Stops the server when it exits.
set -u
root=$(cd "$(dirname "$0")" && pwd)
cd "$root"

dotnet build src/NamazVaktiApp.csproj -c Release -nologo -v q || exit 1
[ -d stubs/node_modules ] || (cd stubs && npm ci --no-audit --no-fund) || exit 1

port=${STUB_PORT:-5087}
mkdir -p .run/home
export HOME="$root/.run/home" MONO_IOMAP=all
export NAMAZVAKTI_API_URL="http://127.0.0.1:$port/api/"
export NAMAZVAKTI_WEATHER_URL="http://127.0.0.1:$port/data/2.5/weather"
export NAMAZVAKTI_VERSION_URL="http://127.0.0.1:$port/version.json"
export NAMAZVAKTI_AUDIO_CDN_URL="http://127.0.0.1:$port/audio/"
export ALSA_CONFIG_PATH="/usr/share/alsa/alsa.conf:$root/stubs/asound.conf"
export NAMAZVAKTI_ALSA_OUT="${NAMAZVAKTI_ALSA_OUT:-$root/.run/alsa.raw}"

PORT=$port node stubs/server.js > .run/stub.log 2>&1 &
stub=$!
xvfb=""
if [ -z "${DISPLAY:-}" ]; then
    export DISPLAY=":$((port - 5000))"
    Xvfb "$DISPLAY" -screen 0 1280x1024x24 -nolisten tcp > .run/xvfb.log 2>&1 &
    xvfb=$!
    echo "No display was set: the program runs on Xvfb $DISPLAY"
fi
trap 'kill $stub ${xvfb} 2>/dev/null' EXIT
for _ in $(seq 50); do curl -sf "${NAMAZVAKTI_API_URL}ulkeler" > /dev/null && break; sleep 0.2; done

mono src/bin/Release/net48/NamazVaktiApp.exe
