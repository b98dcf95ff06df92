#!/usr/bin/env bash
# Starts the local PostgreSQL cluster (Debian's postgresql package must be installed) on
# 127.0.0.1:5432 and sets the password of the role postgres to $PGPASSWORD (default: postgres).
# TCP connections authenticate by password (Debian's default pg_hba.conf).
set -euo pipefail
export PGPASSWORD="${PGPASSWORD:-postgres}"
version=$(ls /usr/lib/postgresql | sort -V | tail -n 1)
status=$(pg_lsclusters -h | awk -v v="$version" '$1 == v && $2 == "main" { print $4 }')
if [ -z "$status" ]; then
    pg_createcluster "$version" main -p 5432 >/dev/null
fi
if [ "$status" != online ]; then
    pg_ctlcluster "$version" main start -o "-c listen_addresses=127.0.0.1 -c port=5432"
fi
echo "ALTER ROLE postgres PASSWORD :'password';" | runuser -u postgres -- psql -q -X -v ON_ERROR_STOP=1 -v password="$PGPASSWORD" -p 5432 -d postgres
