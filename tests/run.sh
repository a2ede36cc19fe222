#!/usr/bin/env bash
# Builds the program and its tests, runs every test under Mono (as root: the tests make their
# own network namespace) and prints "N passed, N failed".
set -u
cd "$(dirname "$0")"
dotnet build Tests.csproj -nologo -v q || exit 1
export MONO_IOMAP=all
xvfb-run -a mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" \
    bin/Debug/net48/Tests.dll -nologo -xml r.xml "$@"
rc=$?
sed -n 's/.*<assembly [^>]* passed="\([0-9]*\)" failed="\([0-9]*\)".*/\1 passed, \2 failed/p' r.xml
exit $rc
