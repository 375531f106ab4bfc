#!/usr/bin/env bash
# Builds the solution, starts the SQL Server stand-in and runs the tests under Mono; ends with "N passed, N failed".
set -uo pipefail
cd "$(dirname "$0")"
dotnet build Lordalia.slnx -nologo -v q || exit 1
./stubs/sqlserver/start.sh || exit 1
# LORDALIA_TEST_DB and LORDALIA_TEST_PORT (five ports from it) let several checkouts test side by side
export LORDALIA_TEST_PORT=${LORDALIA_TEST_PORT:-18523}
sed -i -e "s/Database=[A-Za-z0-9_]*;Pooling/Database=${LORDALIA_TEST_DB:-lordalia_test};Pooling/" \
  -e "s#localhost:[0-9]*/LordaliaServer#localhost:$((LORDALIA_TEST_PORT + 1))/LordaliaServer#" \
  -e "s#localhost:[0-9]*/SMSGateway#localhost:$((LORDALIA_TEST_PORT + 3))/SMSGateway#" \
  -e "s#localhost:[0-9]*/Undesirables#localhost:$((LORDALIA_TEST_PORT + 4))/Undesirables#" tests/bin/Debug/Lordalia.Tests.dll.config
echo $((LORDALIA_TEST_PORT + 1)) > tests/bin/Debug/old.host
RUNNER=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe)
rm -f tests/bin/Debug/results.xml
( cd tests/bin/Debug && mono "$RUNNER" Lordalia.Tests.dll -noshadow -xml results.xml "$@" )
python3 - <<'PY'
import sys, xml.etree.ElementTree as ET
a = ET.parse("tests/bin/Debug/results.xml").getroot().find("assembly")
passed, failed = int(a.get("passed")), int(a.get("failed")) + int(a.get("errors", 0))
print(f"{passed} passed, {failed} failed")
sys.exit(1 if failed or not passed else 0)
PY
