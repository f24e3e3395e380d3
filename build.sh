#!/usr/bin/env bash
# One command for a clean checkout on a new machine: installs what is missing (Mono from
# Debian's packages), builds every project and runs all tests under Mono.
# Prints the tests' closing line "N passed, N failed" and exits non-zero when a step fails.
set -uo pipefail
cd "$(dirname "$0")"

if ! command -v mono >/dev/null 2>&1 || ! command -v mono-service >/dev/null 2>&1; then
  echo "== installing Mono"
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-complete >/dev/null || exit 1
fi
export MONO_IOMAP=all

echo "== building"
dotnet build JaldeMex.sln -nologo -v q -clp:ErrorsOnly || exit 1

echo "== testing"
runner="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
log="$(mktemp)"
mono "$runner" tests/bin/Debug/net48/tests.dll -parallel none -noappdomain 2>&1 | tee "$log"
rc=${PIPESTATUS[0]}
summary=$(grep -E "Total: [0-9]+" "$log" | tail -n 1)
total=$(sed -E 's/.*Total: ([0-9]+).*/\1/' <<<"$summary")
failed=$(sed -E 's/.*Failed: ([0-9]+).*/\1/' <<<"$summary")
errors=$(sed -E 's/.*Errors: ([0-9]+).*/\1/' <<<"$summary")
skipped=$(sed -E 's/.*Skipped: ([0-9]+).*/\1/' <<<"$summary")
rm -f "$log"
if [ -z "$summary" ]; then echo "0 passed, 1 failed"; exit 1; fi
echo "$((total - failed - skipped)) passed, $((failed + errors)) failed, $skipped skipped"
# Mono may die of a signal while tearing down after the runner has printed its summary
# (exit code above 128, such as 134 or 139); the summary decides then.
[ "$rc" -gt 128 ] && rc=$((failed + errors > 0 ? 1 : 0))
exit "$rc"
