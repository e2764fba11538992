#!/usr/bin/env bash
# Builds every part and runs the tests under Mono and Xvfb, with the SQL Server stand-in serving
# both databases from a fresh data folder. Closes with the line "N passed, N failed".
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all

dotnet build stubs/SqlServer -c Release -nologo -v q
dotnet build tests -nologo -v q

export SQLSERVER_PORT=${SQLSERVER_PORT:-14331}
sData=$(mktemp -d)
dotnet stubs/SqlServer/bin/Release/net10.0/SqlServer.dll --port "$SQLSERVER_PORT" --data "$sData" \
    AccessLevelManagement/sql/dbSecurityData.sql MivaBex/sql/dbDataCenter.sql > "$sData/server.log" 2>&1 &
nServerPid=$!
trap 'kill $nServerPid 2>/dev/null; rm -rf "$sData"' EXIT
for i in $(seq 1 60); do
    grep -q "listening" "$sData/server.log" && break
    kill -0 $nServerPid 2>/dev/null || { cat "$sData/server.log"; exit 1; }
    sleep 1
done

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
