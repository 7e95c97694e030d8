#!/usr/bin/env bash
# Installs MariaDB from Debian's packages when it is missing, starts it and loads the pack catalogue (catalogue.sql).
# The library then reaches it at Server=127.0.0.1;Port=3306;Database=umkb;User ID=aupload;Password=aupload.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
sudo=""; [ "$(id -u)" = 0 ] || sudo="sudo"
if ! command -v mariadbd >/dev/null 2>&1 && ! command -v mysqld >/dev/null 2>&1; then
  $sudo apt-get update -qq
  DEBIAN_FRONTEND=noninteractive $sudo apt-get install -y -qq mariadb-server >/dev/null
fi
if ! $sudo mariadb -e 'SELECT 1' >/dev/null 2>&1; then
  $sudo mkdir -p /run/mysqld && $sudo chown mysql:mysql /run/mysqld
  ($sudo mysqld_safe --bind-address=127.0.0.1 --port=3306 >/dev/null 2>&1 &)
  for _ in $(seq 1 60); do $sudo mariadb -e 'SELECT 1' >/dev/null 2>&1 && break; sleep 1; done
fi
$sudo mariadb < "$here/catalogue.sql"
echo "MariaDB ready: umkb.lib_67 loaded"
