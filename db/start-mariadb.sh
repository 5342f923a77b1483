#!/usr/bin/env bash
# Installs MariaDB (and libgdiplus, for image widths on upload) from Debian's packages when missing,
# starts it on 127.0.0.1:3306 with lower_case_table_names=1, creates the database and user that
# the connection string in 001_Business/appsettings.json names (with the databases <name>_…, for tests that
# need an empty one), and loads db/schema.sql.
# Runs as root with no standard input; a second run keeps the data.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
base=${MARIADB_BASE:-/var/lib/enterprise-mariadb}

if ! command -v mariadbd >/dev/null || ! ldconfig -p | grep libgdiplus >/dev/null; then
  export DEBIAN_FRONTEND=noninteractive
  apt-get update -qq </dev/null
  apt-get install -y -qq mariadb-server mariadb-client libgdiplus </dev/null >/dev/null
fi

conn=$(sed -n 's/.*"FDbcontext": *"\([^"]*\)".*/\1/p' "$root/001_Business/appsettings.json")
setting() { echo "$conn" | tr ';' '\n' | sed -n "s/^$1=//Ip" | head -n 1; }
db=$(setting Database); user=$(setting Uid); pwd=$(setting Pwd); port=$(setting Port)

mkdir -p "$base"
cat > "$base/my.cnf" <<CNF
[mysqld]
user=root
datadir=$base/data
socket=$base/mysqld.sock
pid-file=$base/mysqld.pid
log-error=$base/error.log
bind-address=127.0.0.1
port=${port:-3306}
lower_case_table_names=1
character-set-server=utf8mb4
collation-server=utf8mb4_general_ci
[client]
socket=$base/mysqld.sock
CNF

client() { mariadb --defaults-file="$base/my.cnf" -uroot "$@"; }

if ! mariadb-admin --defaults-file="$base/my.cnf" -uroot ping >/dev/null 2>&1; then
  if [ ! -d "$base/data/mysql" ]; then
    mariadb-install-db --defaults-file="$base/my.cnf" --auth-root-authentication-method=socket >/dev/null
  fi
  setsid mariadbd --defaults-file="$base/my.cnf" </dev/null >/dev/null 2>&1 &
  for _ in $(seq 1 60); do
    mariadb-admin --defaults-file="$base/my.cnf" -uroot ping >/dev/null 2>&1 && break
    sleep 1
  done
fi

client <<SQL
CREATE DATABASE IF NOT EXISTS \`$db\` CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;
CREATE USER IF NOT EXISTS '$user'@'127.0.0.1' IDENTIFIED BY '$pwd';
CREATE USER IF NOT EXISTS '$user'@'localhost' IDENTIFIED BY '$pwd';
GRANT ALL ON \`$db\`.* TO '$user'@'127.0.0.1';
GRANT ALL ON \`$db\`.* TO '$user'@'localhost';
GRANT ALL ON \`$db\_%\`.* TO '$user'@'127.0.0.1';
GRANT ALL ON \`$db\_%\`.* TO '$user'@'localhost';
SQL
client "$db" < "$root/db/schema.sql"
echo "MariaDB is up on 127.0.0.1:${port:-3306}, database $db, schema loaded"
