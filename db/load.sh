#!/bin/bash
# Starts the PostgreSQL 15 cluster on 127.0.0.1:5432 and (re)creates the database panschema from the plain SQL
# beside this file (schema.sql, then seed.sql). User and password: panschema/panschema; PANSCHEMA_DBNAME names another database.
set -e
DB=${PANSCHEMA_DBNAME:-panschema}
cd "$(dirname "$0")"
pg_ctlcluster 15 main status >/dev/null 2>&1 || pg_ctlcluster 15 main start
until pg_isready -q -h 127.0.0.1 -p 5432; do sleep 0.5; done
su postgres -c "psql -q -p 5432 -v ON_ERROR_STOP=1" <<SQL
drop database if exists $DB with (force);
do \$\$ begin if not exists (select from pg_roles where rolname = 'panschema') then
  create role panschema login password 'panschema'; end if; end \$\$;
create database $DB owner panschema;
\c $DB
create extension if not exists orafce;
alter database $DB set search_path to "\$user", public, oracle, pg_catalog;
-- Oracle's conversion of text assigned to a number column (beside schema.sql's implicit comparisons); only the owner of
-- text or numeric may make this cast, so it is made here and not in schema.sql
create cast (text as numeric) with inout as assignment;
SQL
for f in schema.sql seed.sql; do
  [ -f $f ] && PGPASSWORD=panschema psql -q -h 127.0.0.1 -p 5432 -U panschema -d $DB -v ON_ERROR_STOP=1 -f $f
done
echo "database $DB loaded"
