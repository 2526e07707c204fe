#!/usr/bin/env bash
# Installs MariaDB when it is missing, starts it, and loads db/schema.sql afresh into the database
# that the App.config files name; SQL files given as arguments are loaded after it.
set -eu
cd "$(dirname "$0")/.."
if ! command -v mariadbd >/dev/null; then
    apt-get update -q && DEBIAN_FRONTEND=noninteractive apt-get install -y -q mariadb-server
fi
if ! mariadb-admin ping >/dev/null 2>&1; then
    service mariadb start || service mysql start
fi
mariadb -e "DROP DATABASE IF EXISTS travel; CREATE DATABASE travel;
    CREATE USER IF NOT EXISTS 'travel'@'localhost' IDENTIFIED BY 'travel';
    GRANT ALL ON travel.* TO 'travel'@'localhost';"
for f in db/schema.sql "$@"; do
    mariadb travel < "$f"
done
