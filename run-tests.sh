#!/usr/bin/env bash
# Builds everything and runs all tests under the Wine stand-in (stubs/wine/wine), in a display of
# their own and with a home folder of their own (settings, registry, desktop files).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Program.sln -nologo -v q
nunit="${NUGET_PACKAGES:-$HOME/.nuget/packages}/nunit.consolerunner/3.16.3/tools/nunit3-console.exe"
tests="$PWD/001_WineBootloader/src/Tests/bin/Debug/net48/WineBootloader.Tests.dll"
export HOME="$(mktemp -d)"
export PELRIVIA_RUNTIMETOOLSDIR="$PWD/stubs/tools"
run=(stubs/wine/wine "$nunit" --inprocess --noresult "$tests" "$@")
if [ -z "${DISPLAY:-}" ]; then
    xvfb-run -a "${run[@]}"
else
    "${run[@]}"
fi
