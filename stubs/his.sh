#!/usr/bin/env bash
# Sets up the stand-in HIS database: starts the machine's PostgreSQL 15, creates the users
# sd_hospital and sd_dzbljk, creates database his anew and loads his.sql into it.
set -euo pipefail
cd "$(dirname "$0")"
pg_lsclusters -h | grep -q '^15 main' || pg_createcluster 15 main
pg_ctlcluster 15 main status >/dev/null || pg_ctlcluster 15 main start
psql() { runuser -u postgres -- env PGOPTIONS="-c client_min_messages=warning" psql -X -q -v ON_ERROR_STOP=1 "$@"; }
psql <<'SQL'
DROP DATABASE IF EXISTS his WITH (FORCE);
DROP ROLE IF EXISTS sd_hospital;
DROP ROLE IF EXISTS sd_dzbljk;
CREATE ROLE sd_hospital LOGIN PASSWORD 'sd_hospital';
CREATE ROLE sd_dzbljk LOGIN PASSWORD 'sd_dzbljk';
CREATE DATABASE his ENCODING 'UTF8' TEMPLATE template0;
SQL
psql -d his < his.sql
psql -d his <<'SQL'
GRANT ALL ON ALL TABLES IN SCHEMA public TO sd_hospital, sd_dzbljk;
GRANT ALL ON ALL SEQUENCES IN SCHEMA public TO sd_hospital, sd_dzbljk;
SQL
