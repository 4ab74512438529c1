#!/usr/bin/env bash
# Builds the program and its tests, starts what the tests need (stubs/stand-ins.sh: the stand-in
# server, Xvfb when no display is set, the ALSA file stand-in) with a HOME of their own, runs
# them with the xunit console runner under Mono, stops what it started, and prints
# "N passed, N failed". Arguments go to the runner (e.g. -class NamazVaktiApp.Tests.StartupTests).
set -u
root=$(cd "$(dirname "$0")" && pwd)
cd "$root"

dotnet build tests/NamazVaktiApp.Tests.csproj -c Release -nologo -v q || exit 1
packages=$(dotnet nuget locals global-packages -l | sed -E 's/^global-packages: *//')
runner="$packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"

port=${STUB_PORT:-5187}
logs=$(mktemp -d)
mkdir -p "$logs/home"
export HOME="$logs/home"
. stubs/stand-ins.sh

timeout 1500 mono "$runner" tests/bin/Release/net48/NamazVaktiApp.Tests.dll -noshadow -parallel none -verbose "$@" | tee "$logs/out.txt"
status=${PIPESTATUS[0]}

kill $stub $xvfb 2>/dev/null
summary=$(grep -E "Total: [0-9]+" "$logs/out.txt" | tail -1)
total=$(echo "$summary" | sed -nE 's/.*Total: ([0-9]+).*/\1/p')
failed=$(echo "$summary" | sed -nE 's/.*Failed: ([0-9]+).*/\1/p')
errors=$(echo "$summary" | sed -nE 's/.*Errors: ([0-9]+).*/\1/p')
skipped=$(echo "$summary" | sed -nE 's/.*Skipped: ([0-9]+).*/\1/p')
rm -rf "$logs"
total=${total:-0}; failed=$(( ${failed:-0} + ${errors:-0} )); skipped=${skipped:-0}
echo "$(( total - failed - skipped )) passed, $failed failed"
[ "$status" -eq 0 ] && [ "$failed" -eq 0 ] && [ "$total" -gt 0 ]
