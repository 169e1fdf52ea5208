#!/bin/bash
# Builds everything, then runs the tests under Mono with the xunit console runner.
set -e
cd "$(dirname "$0")/.."
scripts/build.sh
mkdir -p run
RUNNER="$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
set +e
mono "$RUNNER" tests/PrintRelease.Tests/bin/Debug/PrintRelease.Tests.dll -parallel none -noshadow 2>&1 | tee run/test.log
status=${PIPESTATUS[0]}
set -e
summary=$(grep -E "Total: [0-9]+" run/test.log | tail -1)
total=$(echo "$summary" | sed -E 's/.*Total: ([0-9]+).*/\1/')
failed=$(echo "$summary" | sed -E 's/.*Failed: ([0-9]+).*/\1/')
errors=$(echo "$summary" | sed -E 's/.*Errors: ([0-9]+).*/\1/')
skipped=$(echo "$summary" | sed -E 's/.*Skipped: ([0-9]+).*/\1/')
echo "Tests: $((total - failed - skipped)) passed, $((failed + errors)) failed, $skipped skipped"
exit $status
