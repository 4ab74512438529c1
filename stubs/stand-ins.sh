# Sourced by test.sh and start.sh: points the program at this machine's stand-ins and starts
# them. Needs $root (the repository), $port (the stand-in server's port) and $logs (a folder).
# Sets $stub and $xvfb to the process ids it started.
export MONO_IOMAP=all
export NAMAZVAKTI_STUB_URL="http://127.0.0.1:$port/"
export NAMAZVAKTI_API_URL="${NAMAZVAKTI_STUB_URL}api/"
export NAMAZVAKTI_WEATHER_URL="${NAMAZVAKTI_STUB_URL}data/2.5/weather"
export NAMAZVAKTI_VERSION_URL="${NAMAZVAKTI_STUB_URL}version.json"
export NAMAZVAKTI_AUDIO_CDN_URL="${NAMAZVAKTI_STUB_URL}audio/"
export ALSA_CONFIG_PATH="/usr/share/alsa/alsa.conf:$root/stubs/asound.conf"
export NAMAZVAKTI_ALSA_OUT="${NAMAZVAKTI_ALSA_OUT:-$logs/alsa.raw}"

[ -d "$root/stubs/node_modules" ] || (cd "$root/stubs" && npm ci --no-audit --no-fund) || exit 1
PORT=$port node "$root/stubs/server.js" > "$logs/stub.log" 2>&1 &
stub=$!
xvfb=""
if [ -z "${DISPLAY:-}" ]; then
    export DISPLAY=":$((port - 5000))"
    Xvfb "$DISPLAY" -screen 0 1280x1024x24 -nolisten tcp > "$logs/xvfb.log" 2>&1 &
    xvfb=$!
    echo "No display was set: running on Xvfb $DISPLAY"
    for _ in $(seq 50); do [ -e "/tmp/.X11-unix/X${DISPLAY#:}" ] && break; sleep 0.2; done
fi
for _ in $(seq 50); do curl -sf "${NAMAZVAKTI_API_URL}ulkeler" > /dev/null && break; sleep 0.2; done
