#!/usr/bin/env bash
# Starts the SQL Server stand-in and the program at ${1:-http://localhost:8523} (…/LordaliaServer/WEB/<action>).
set -euo pipefail
cd "$(dirname "$0")"
./stubs/sqlserver/start.sh
dotnet build 001_WEBHOST/WEBHOST.csproj -nologo -v q
cd 001_WEBHOST/bin/Debug && exec mono WEBHOST.exe "${1:-http://localhost:8523}"
