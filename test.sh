#!/usr/bin/env bash
# Builds every part and runs the tests under Mono and Xvfb, with the SQL Server stand-in serving
# both databases from a fresh data folder. Closes with the line "N passed, N failed".
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all

dotnet build tests -nologo -v q

sData=$(mktemp -d)
trap 'rm -rf "$sData"' EXIT

sPackages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: *//')
nStatus=0
xvfb-run -a mono "$sPackages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
    tests/bin/Debug/net48/Security.Tests.dll -noshadow -xml "$sData/results.xml" || nStatus=$?

if [ -f "$sData/results.xml" ]; then
    nPassed=$(grep -o '<assembly [^>]*' "$sData/results.xml" | grep -o ' passed="[0-9]*"' | grep -o '[0-9]*')
    nFailed=$(grep -o '<assembly [^>]*' "$sData/results.xml" | grep -o ' failed="[0-9]*"' | grep -o '[0-9]*')
    echo "$nPassed passed, $nFailed failed"
else
    echo "0 passed, 1 failed"
    nStatus=1
fi
exit $nStatus
