#!/usr/bin/env bash
# Compila todo y corre las pruebas: arranca MariaDB local (lower_case_table_names=1)
# y carga db/schema.sql en la base de prueba ps_pruebas.
set -euo pipefail
cd "$(dirname "$0")"

if ! mysqladmin ping --silent 2>/dev/null; then
  mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
  (mysqld_safe --lower_case_table_names=1 >/dev/null 2>&1 &)
  for i in $(seq 1 60); do mysqladmin ping --silent 2>/dev/null && break; sleep 1; done
fi
if [ "$(mysql -N -e 'SELECT @@lower_case_table_names')" != "1" ]; then
  echo "MariaDB corre sin lower_case_table_names=1: deténgalo (mysqladmin shutdown) y vuelva a correr." >&2
  exit 1
fi
mysql -e "DROP DATABASE IF EXISTS ps_pruebas; CREATE DATABASE ps_pruebas;
  CREATE USER IF NOT EXISTS 'ps'@'%' IDENTIFIED BY 'ps'; CREATE USER IF NOT EXISTS 'ps'@'localhost' IDENTIFIED BY 'ps';
  GRANT ALL ON *.* TO 'ps'@'%'; GRANT ALL ON *.* TO 'ps'@'localhost';"
mysql ps_pruebas < db/schema.sql

dotnet test PuntoDeVenta.slnx
