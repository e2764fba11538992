#!/usr/bin/env bash
# Starts one program: ./start.sh Framework | AccessLevelManagement | Example (MivaBex's example)
# Builds it, starts the SQL Server stand-in on 127.0.0.1:14330 where nothing listens there yet,
# then runs the program under Mono (under Xvfb where there is no display).
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all

case "${1:-}" in
    Framework) sProject=Framework; sExe=Framework/bin/Debug/net48/Framework.exe ;;
    AccessLevelManagement) sProject=AccessLevelManagement; sExe=AccessLevelManagement/bin/Debug/net48/AccessLevelManagement.exe ;;
    Example) sProject=MivaBex/example; sExe=MivaBex/example/bin/Debug/net48/MivaBexExample.exe ;;
    *) echo "usage: ./start.sh Framework | AccessLevelManagement | Example" >&2; exit 2 ;;
esac

dotnet build "$sProject" -nologo -v q

if ! (exec 3<>/dev/tcp/127.0.0.1/14330) 2>/dev/null; then
    dotnet build stubs/SqlServer -c Release -nologo -v q
    mkdir -p .data
    nohup dotnet stubs/SqlServer/bin/Release/net10.0/SqlServer.dll --port 14330 --data .data \
        AccessLevelManagement/sql/dbSecurityData.sql MivaBex/sql/dbDataCenter.sql > .data/server.log 2>&1 &
    for i in $(seq 1 60); do
        grep -q "listening" .data/server.log && break
        sleep 1
    done
fi

if [ -n "${DISPLAY:-}" ] || [ "$1" = Example ]; then
    exec mono "$sExe"
else
    exec xvfb-run -a mono "$sExe"
fi
