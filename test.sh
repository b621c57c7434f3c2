#!/usr/bin/env bash
# Builds the solution, starts MariaDB and the web applications on 127.0.0.1, runs every test project,
# and ends with the line "N passed, N failed".
set -u
cd "$(dirname "$0")"
export PLM_PORT=${PLM_PORT:-8780}
export PLM_BASE_URL=${PLM_BASE_URL:-http://127.0.0.1:$PLM_PORT}
export MONO_IOMAP=all

dotnet build plm.sln || exit 1

# MariaDB for the reporting engine's data: database plmtest, user plm/plm.
if command -v mysqld >/dev/null; then
	(service mariadb start || service mysql start) >/dev/null 2>&1
	mysql -uroot -e "CREATE DATABASE IF NOT EXISTS plmtest; CREATE USER IF NOT EXISTS 'plm'@'localhost' IDENTIFIED BY 'plm'; CREATE USER IF NOT EXISTS 'plm'@'127.0.0.1' IDENTIFIED BY 'plm'; GRANT ALL ON plmtest.* TO 'plm'@'localhost'; GRANT ALL ON plmtest.* TO 'plm'@'127.0.0.1';" || echo "MariaDB is not available" >&2
fi

web/start.sh || exit 1
trap 'web/start.sh stop' EXIT

log=$(mktemp)
dotnet test plm.sln --no-build -m:1 2>&1 | tee "$log"
status=${PIPESTATUS[0]}
passed=$(grep -aoE 'Passed: +[0-9]+' "$log" | awk '{s+=$2} END {print s+0}')
failed=$(grep -aoE 'Failed: +[0-9]+' "$log" | awk '{s+=$2} END {print s+0}')
rm -f "$log"
echo "$passed passed, $failed failed"
exit $status
