#!/bin/sh
# 替身: 泰格后台 SQL Server。启动本机的 PostgreSQL (只听 loopback)，建立角色与数据库，并载入 schema.sql。
# 用法: stubs/db/start.sh [用户] [密码] [数据库]   (默认与 start/App.config 一致)
set -e
user=${1:-pritelor}; password=${2:-pritelor}; database=${3:-pritelor}
here=$(cd "$(dirname "$0")" && pwd)
service postgresql start >/dev/null
as_postgres() { su postgres -c "psql -v ON_ERROR_STOP=1 -qtA $*"; }
until as_postgres "-c 'select 1'" >/dev/null 2>&1; do sleep 1; done
[ -n "$(as_postgres "-c \"select 1 from pg_roles where rolname = '$user'\"")" ] ||
  as_postgres "-c \"create role $user login password '$password'\""
[ -n "$(as_postgres "-c \"select 1 from pg_database where datname = '$database'\"")" ] ||
  as_postgres "-c \"create database $database owner $user\""
export PGPASSWORD="$password" PGOPTIONS='-c client_min_messages=warning'
psql -v ON_ERROR_STOP=1 -q -h 127.0.0.1 -U "$user" -d "$database" -f "$here/schema.sql"
psql -qtA -h 127.0.0.1 -U "$user" -d "$database" -c "select 'database ready: ' || current_database()"
