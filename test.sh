#!/usr/bin/env bash
# Builds the program and the tests, starts the program (start.sh), runs the tests under Mono, stops it.
set -uo pipefail
cd "$(dirname "$0")"
dotnet build -c Release -v q -nologo tests || exit 1
./start.sh || { ./start.sh stop; exit 1; }
PKGS=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
mono "$PKGS/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" tests/bin/Release/net48/Tests.dll -noshadow -parallel none "$@" | tee .run/tests.log
rc=${PIPESTATUS[0]}
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' .run/tests.log |
  awk '{ printf "%d passed, %d failed, %d skipped\n", $1 - $2 - $3 - $4, $2 + $3, $4 }'
[ "$rc" -eq 0 ] && grep -q "Total: [1-9]" .run/tests.log || rc=1
./start.sh stop
exit $rc
