#!/usr/bin/env bash
# Installs what is missing, starts PostgreSQL and Redis, and creates the role, the database and its tables. Safe to run twice.
set -e
cd "$(dirname "$0")"
if ! command -v mono >/dev/null || ! command -v redis-server >/dev/null || ! command -v pg_ctlcluster >/dev/null; then
    apt-get update && apt-get install -y mono-complete redis-server postgresql
fi
pg_ctlcluster 15 main start >/dev/null 2>&1 || true
redis-cli ping >/dev/null 2>&1 || redis-server --daemonize yes
until pg_isready -q -h localhost; do sleep 1; done
if ! su postgres -c "psql -tAc \"SELECT 1 FROM pg_roles WHERE rolname = 'travel'\"" | grep -q 1; then
    su postgres -c "psql -c \"CREATE ROLE travel LOGIN PASSWORD 'travel'\""
    su postgres -c "createdb -O travel travel"
fi
PGOPTIONS="-c client_min_messages=warning" PGPASSWORD=travel psql -q -h localhost -U travel -d travel -f src/TravelDAL/schema.sql
