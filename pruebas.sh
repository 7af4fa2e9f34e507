#!/usr/bin/env bash
# Compila todo y corre las pruebas: arranca MariaDB local (lower_case_table_names=1)
# y carga db/schema.sql en la base de prueba ps_pruebas.
set -euo pipefail
cd "$(dirname "$0")"

if [ "$(mysql -N -e 'SELECT @@lower_case_table_names' 2>/dev/null)" != "1" ]; then
  mysqladmin shutdown 2>/dev/null || true
  mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
  (mysqld_safe --lower_case_table_names=1 >/dev/null 2>&1 &)
  for i in $(seq 1 60); do mysqladmin ping --silent 2>/dev/null && break; sleep 1; done
fi
mysql -e "DROP DATABASE IF EXISTS ps_pruebas; CREATE DATABASE ps_pruebas;
  CREATE USER IF NOT EXISTS 'ps'@'%' IDENTIFIED BY 'ps'; CREATE USER IF NOT EXISTS 'ps'@'localhost' IDENTIFIED BY 'ps';
  GRANT ALL ON *.* TO 'ps'@'%'; GRANT ALL ON *.* TO 'ps'@'localhost';"
mysql ps_pruebas < db/schema.sql

# CUPS con la cola Ticket (cups-pdf) para TicketPrinter1 de DaldaDor: cada ticket impreso queda como PDF en $HOME/PDF.
if ! pgrep -x cupsd >/dev/null; then
  cupsd
  for i in $(seq 1 30); do lpstat -r 2>/dev/null | grep -q 'is running' && break; sleep 1; done
fi
lpstat -p Ticket >/dev/null 2>&1 || lpadmin -p Ticket -E -v cups-pdf:/ -P /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd

dotnet test PuntoDeVenta.slnx
