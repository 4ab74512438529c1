#!/usr/bin/env bash
# Builds the program and its tests, starts what the tests need (the stand-in server from stubs/,
# Xvfb when no display is set, a HOME of their own, the ALSA file stand-in), runs them with the
# xunit console runner under Mono, stops what it started, and prints "N passed, N failed".
set -u
root=$(cd "$(dirname "$0")" && pwd)
cd "$root"

dotnet build tests/NamazVaktiApp.Tests.csproj -c Release -nologo -v q || exit 1
[ -d stubs/node_modules ] || (cd stubs && npm ci --no-audit --no-fund) || exit 1

packages=$(dotnet nuget locals global-packages -l | sed -E 's/^global-packages: *//')
runner="$packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
work=$(mktemp -d)
port=${STUB_PORT:-5187}
export HOME="$work/home" MONO_IOMAP=all
mkdir -p "$HOME"
export NAMAZVAKTI_STUB_URL="http://127.0.0.1:$port/"
export NAMAZVAKTI_API_URL="${NAMAZVAKTI_STUB_URL}api/"
export NAMAZVAKTI_WEATHER_URL="${NAMAZVAKTI_STUB_URL}data/2.5/weather"
export NAMAZVAKTI_VERSION_URL="${NAMAZVAKTI_STUB_URL}version.json"
export NAMAZVAKTI_AUDIO_CDN_URL="${NAMAZVAKTI_STUB_URL}audio/"
export ALSA_CONFIG_PATH="/usr/share/alsa/alsa.conf:$root/stubs/asound.conf"
export NAMAZVAKTI_ALSA_OUT="$work/alsa.raw"

PORT=$port node stubs/server.js > "$work/stub.log" 2>&1 &
stub=$!
xvfb=""
if [ -z "${DISPLAY:-}" ]; then
    export DISPLAY=":$((port - 5000))"
    Xvfb "$DISPLAY" -screen 0 1280x1024x24 -nolisten tcp > "$work/xvfb.log" 2>&1 &
    xvfb=$!
fi
for _ in $(seq 50); do [ -e "/tmp/.X11-unix/X${DISPLAY#:}" ] && break; sleep 0.2; done
for _ in $(seq 50); do curl -sf "${NAMAZVAKTI_STUB_URL}api/ulkeler" > /dev/null && break; sleep 0.2; done

timeout 1500 mono "$runner" tests/bin/Release/net48/NamazVaktiApp.Tests.dll -noshadow -parallel none "$@" | tee "$work/out.txt"
status=${PIPESTATUS[0]}

kill "$stub" 2>/dev/null
[ -n "$xvfb" ] && kill "$xvfb" 2>/dev/null
summary=$(grep -E "Total: [0-9]+" "$work/out.txt" | tail -1)
total=$(echo "$summary" | sed -nE 's/.*Total: ([0-9]+).*/\1/p')
failed=$(echo "$summary" | sed -nE 's/.*Failed: ([0-9]+).*/\1/p')
errors=$(echo "$summary" | sed -nE 's/.*Errors: ([0-9]+).*/\1/p')
skipped=$(echo "$summary" | sed -nE 's/.*Skipped: ([0-9]+).*/\1/p')
rm -rf "$work"
total=${total:-0}; failed=$(( ${failed:-0} + ${errors:-0} )); skipped=${skipped:-0}
echo "$(( total - failed - skipped )) passed, $failed failed"
[ "$status" -eq 0 ] && [ "$failed" -eq 0 ] && [ "$total" -gt 0 ]
