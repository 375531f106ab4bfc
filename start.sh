#!/usr/bin/env bash
# Starts the SQL Server stand-in, the SMS gateway and undesirables register stand-ins (at the addresses of the program's
# config) and the program at ${1:-http://localhost:8523} (…/LordaliaServer/WEB/<action>); Enter stops them all.
set -euo pipefail
cd "$(dirname "$0")"
./stubs/sqlserver/start.sh
for p in WEBHOST/WEBHOST stubs/SmsGateway/SmsGateway stubs/UndesirablesRegister/UndesirablesRegister; do dotnet build $p.csproj -nologo -v q; done
cd WEBHOST/bin/Debug
setting() { sed -n "s|.*key=\"$1\" value=\"\([^\"]*\)\".*|\1|p" WEBHOST.exe.config; }
mono ../../../stubs/SmsGateway/bin/Debug/SmsGatewayStandIn.exe "$(setting SMSGatewayAddress)" &
mono ../../../stubs/UndesirablesRegister/bin/Debug/UndesirablesRegisterStandIn.exe "$(setting UndesirablesRegisterAddress)" &
trap 'kill $(jobs -p)' EXIT
mono WEBHOST.exe "${1:-http://localhost:8523}"
