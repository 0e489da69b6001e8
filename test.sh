#!/usr/bin/env bash
# Builds the program and the tests, starts the program (start.sh), runs the tests under Mono, stops it.
set -uo pipefail
cd "$(dirname "$0")"
dotnet build -c Release -v q -nologo tests || exit 1
./start.sh || { ./start.sh stop; exit 1; }
PKGS=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
mono "$PKGS/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" tests/bin/Release/net48/Tests.dll -noshadow -parallel none "$@"
rc=$?
./start.sh stop
exit $rc
