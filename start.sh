#!/usr/bin/env bash
# Starts the configurator from its output folder with the stand-ins it needs here: the SQL Server
# stand-in on 127.0.0.1:1433 and the support service's on localhost:8085 (App.config's
# JaldetiaVersionServiceURL), stubs/bin first on PATH, MONO_IOMAP=all, under xvfb-run when there
# is no display. With four arguments (jaldetiaRoot connectionString licenseKey webRoot) it
# completes an install without interaction. Data stays under $JALDETIA_DATA (~/.jaldetia).
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
data=${JALDETIA_DATA:-$HOME/.jaldetia}
mkdir -p "$data/sqlserver" "$data/versionservice"

dotnet build "$here/Jaldetia.Configurator.slnx" -v quiet -nologo > /dev/null
export MONO_IOMAP=all
export PATH="$here/stubs/bin:$PATH"

mono "$here/stubs/SqlServer/bin/Debug/net48/SqlServerStandIn.exe" 1433 "$data/sqlserver" > "$data/sqlserver.log" 2>&1 &
sql=$!
mono "$here/stubs/VersionService/bin/Debug/net48/VersionServiceStandIn.exe" 8085 "$data/versionservice" > "$data/versionservice.log" 2>&1 &
service=$!
trap 'kill $sql $service 2> /dev/null' EXIT
sleep 2

cd "$here/src/bin/Debug/net48"
if [ -n "${DISPLAY:-}" ] || [ "$#" -eq 4 ]; then
    mono Jaldetia.Configurator.exe "$@"
else
    xvfb-run -a mono Jaldetia.Configurator.exe "$@"
fi
