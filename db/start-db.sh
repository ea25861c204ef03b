#!/bin/sh
# Starts a private MariaDB (sql_mode=MSSQL) for the CalData/GRCOFFICE databases, loads schema.sql
# afresh and writes an odbc.ini with DSNs caldata and grcoffice.
# Needs the Debian packages mariadb-server, unixodbc and odbc-mariadb.
set -e
DIR=${DB_DIR:-/tmp/dataworks-db}; PORT=${DB_PORT:-3307}; SOCK=$DIR/mysqld.sock
SQL="mariadb --socket=$SOCK -uroot"
mkdir -p "$DIR"
[ -d "$DIR/data/mysql" ] || mariadb-install-db --user=root --datadir="$DIR/data" >"$DIR/install.log" 2>&1
if ! $SQL -e "select 1" >/dev/null 2>&1; then
  mariadbd --user=root --datadir="$DIR/data" --socket="$SOCK" --port=$PORT --bind-address=127.0.0.1 \
    --pid-file="$DIR/mysqld.pid" --log-error="$DIR/error.log" --skip-log-bin \
    --sql-mode=MSSQL --lower-case-table-names=1 >/dev/null 2>&1 &
  for i in $(seq 60); do $SQL -e "select 1" >/dev/null 2>&1 && break; sleep 1; done
fi
$SQL -e "CREATE USER IF NOT EXISTS 'dw'@'%' IDENTIFIED BY 'dw'; CREATE USER IF NOT EXISTS 'dw'@'localhost' IDENTIFIED BY 'dw';
  GRANT ALL ON *.* TO 'dw'@'%'; GRANT ALL ON *.* TO 'dw'@'localhost';
  DROP DATABASE IF EXISTS caldata; DROP DATABASE IF EXISTS grcoffice;"
$SQL < "$(dirname "$0")/schema.sql"
DRV=$(dpkg -L odbc-mariadb | grep 'libmaodbc\.so$' | head -1)
: > "$DIR/odbc.ini"
for db in caldata grcoffice; do
  printf '[%s]\nDriver = %s\nServer = 127.0.0.1\nPort = %s\nDatabase = %s\n\n' $db "$DRV" $PORT $db >> "$DIR/odbc.ini"
done
echo "export ODBCINI=$DIR/odbc.ini"
echo "export DATAWORKS_CALDATA_DSN='DSN=caldata;UID=dw;PWD=dw' DATAWORKS_GRCOFFICE_DSN='DSN=grcoffice;UID=dw;PWD=dw'"
