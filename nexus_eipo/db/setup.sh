#!/usr/bin/env bash
# Starts MariaDB when it is not running, creates the nexus_eipo database and the program's user,
# and loads the schema (db/mysql.sql), which recreates every table.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
if ! mysqladmin ping --silent >/dev/null 2>&1; then
    service mariadb start >/dev/null 2>&1 || (mysqld_safe >/dev/null 2>&1 &)
    for i in $(seq 60); do mysqladmin ping --silent >/dev/null 2>&1 && break; sleep 1; done
fi
mysql -uroot <<'SQL'
CREATE DATABASE IF NOT EXISTS nexus_eipo CHARACTER SET latin1;
CREATE USER IF NOT EXISTS 'nexus_eipo'@'localhost' IDENTIFIED BY 'nexus_eipo_pwd';
CREATE USER IF NOT EXISTS 'nexus_eipo'@'127.0.0.1' IDENTIFIED BY 'nexus_eipo_pwd';
GRANT ALL ON nexus_eipo.* TO 'nexus_eipo'@'localhost';
GRANT ALL ON nexus_eipo.* TO 'nexus_eipo'@'127.0.0.1';
SQL
mysql -uroot nexus_eipo < "$here/mysql.sql"
echo "nexus_eipo database ready."
