#!/usr/bin/env bash
# SQL Server stand-in: installs and starts MariaDB, and loads the AlmeVo sample database from AlmeVo.sql.
set -e
cd "$(dirname "$0")"
if ! dpkg -s mariadb-server >/dev/null 2>&1
then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server
fi
service mariadb start
mysql -e "DROP DATABASE IF EXISTS AlmeVo; CREATE DATABASE AlmeVo;
    DROP USER IF EXISTS almevo@localhost; CREATE USER almevo@localhost IDENTIFIED BY 'almevo';
    GRANT ALL ON AlmeVo.* TO almevo@localhost;"
mysql --comments -ualmevo -palmevo AlmeVo < AlmeVo.sql
