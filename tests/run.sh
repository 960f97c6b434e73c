#!/usr/bin/env bash
# Builds the client, its stand-ins and the tests, then runs all the tests under Mono and Xvfb, with
# HOME and TMPDIR in fresh temporary folders (the client looks under the user's documents folder and
# reads the telemetry map from the temp folder).
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build tests/TB_Client.Tests.csproj -c Release
out=tests/bin/Release/net48
export HOME=$(mktemp -d) TMPDIR=$(mktemp -d) MONO_IOMAP=all
status=0
xvfb-run -a -s "-screen 0 1280x800x24" mono "$out/xunit.console.exe" "$out/TB_Client.Tests.dll" -noshadow -noappdomain -parallel none "$@" | tee "$TMPDIR/tests.log" || status=$?
# The closing line: N passed, N failed
awk '/Total: [0-9]+/ { gsub(",", ""); for (i = 1; i <= NF; i++) { if ($i == "Total:") t = $(i + 1); if ($i == "Errors:") e = $(i + 1); if ($i == "Failed:") f = $(i + 1); if ($i == "Skipped:") s = $(i + 1) } print t - f - s " passed, " f + e " failed, " s " skipped" }' "$TMPDIR/tests.log"
exit $status
