#!/usr/bin/env bash
# Starts and stops the SQL Server stand-in: PostgreSQL (as the user postgres, on port 5433, with its
# cluster in /var/tmp/pmtest, made with PMTest and 001_DAL/schema.sql when first started) and the TDS
# listener tds_server.py on 127.0.0.1:1433.
#   sqlserver.sh start | stop | run COMMAND...   (run: start, COMMAND, stop; exits as COMMAND did)
set -e
here=$(cd "$(dirname "$0")" && pwd)
folder=/var/tmp/pmtest
bin=$(ls -d /usr/lib/postgresql/*/bin | tail -n 1)
as_postgres() { su postgres -s /bin/sh -c "$*"; }

start() {
    if [ ! -d $folder/data ]; then
        mkdir -p $folder && chown postgres $folder
        as_postgres "$bin/initdb -A trust -U postgres -E UTF8 --locale=C -D $folder/data" > /dev/null
        fresh=1
    fi
    as_postgres "$bin/pg_ctl -w -s -D $folder/data -l $folder/postgres.log \
        -o '-p 5433 -k $folder -c listen_addresses=127.0.0.1' start"
    if [ -n "$fresh" ]; then
        psql -q -h 127.0.0.1 -p 5433 -U postgres -c 'create database "PMTest"'
        psql -q -h 127.0.0.1 -p 5433 -U postgres -d PMTest -v ON_ERROR_STOP=1 -f "$here/../001_DAL/schema.sql"
    fi
    /usr/bin/python3 "$here/tds_server.py" > $folder/tds.log 2>&1 &
    echo $! > $folder/tds.pid
    for _ in $(seq 50); do (: < /dev/tcp/127.0.0.1/1433) 2> /dev/null && return; sleep 0.1; done
    echo "the TDS listener did not start: $folder/tds.log" >&2 && return 1
}

stop() {
    kill "$(cat $folder/tds.pid)" 2> /dev/null || true
    as_postgres "$bin/pg_ctl -s -D $folder/data stop -m fast" || true
}

case "$1" in
    start) start ;;
    stop) stop ;;
    run) shift; start; set +e; "$@"; status=$?; stop; exit $status ;;
    *) echo "usage: $0 start | stop | run COMMAND..." >&2; exit 2 ;;
esac
