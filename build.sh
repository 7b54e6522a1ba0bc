#!/usr/bin/env bash
# Installs what is missing, starts Firebird, creates the databases, builds Eltavik and runs its tests.
set -euo pipefail
cd "$(dirname "$0")"

export DEBIAN_FRONTEND=noninteractive
apt-get update
apt-get install -y mono-complete xvfb libgdiplus firebird3.0-server firebird3.0-utils

# Firebird server on localhost:3050
pgrep -x firebird >/dev/null || /usr/sbin/fbguard -daemon -forever
for i in $(seq 30); do (echo > /dev/tcp/127.0.0.1/3050) 2>/dev/null && break; sleep 1; done
. /etc/firebird/3.0/SYSDBA.password
export ISC_USER ISC_PASSWORD
export ELTAVIK_PASSWORD="${ELTAVIK_PASSWORD:-eltavik}"

# The program's database (alias FEROXTID, kept when it exists) and the test database (made anew)
data=/var/lib/firebird/3.0/data
conf=/etc/firebird/3.0/databases.conf
grep -q '^FEROXTID ' $conf || echo "FEROXTID = $data/feroxtid.fdb" >> $conf
grep -q '^ELTAVIK_TEST ' $conf || echo "ELTAVIK_TEST = $data/eltavik_test.fdb" >> $conf
rm -f $data/eltavik_test.fdb
for db in eltavik_test feroxtid; do
  if [ ! -f $data/$db.fdb ]; then
    echo "CREATE DATABASE 'localhost:$data/$db.fdb' DEFAULT CHARACTER SET UTF8;" | isql-fb -q
    isql-fb -q -i db/schema.sql localhost:$data/$db.fdb
  fi
done
echo "CREATE OR ALTER USER ELTAVIK PASSWORD '$ELTAVIK_PASSWORD'; COMMIT;" | isql-fb -q localhost:ELTAVIK_TEST

dotnet build -c Release tests/Eltavik.Tests/Eltavik.Tests.csproj
MONO_IOMAP=all xvfb-run -a mono tests/Eltavik.Tests/bin/Release/net48/Eltavik.Tests.exe
