#!/usr/bin/env bash
# Crée la base (utilisateur postgres, mot de passe postgres, base backend) sur le PostgreSQL local,
# puis charge le schéma db/schema.sql s'il existe. À lancer en root ou en utilisateur postgres.
set -euo pipefail
cd "$(dirname "$0")"
DB=${BACKEND_DB:-backend}
as_pg() { if [ "$(id -un)" = postgres ]; then "$@"; else su postgres -c "$(printf '%q ' "$@")"; fi; }
as_pg psql -q -h 127.0.0.1 -d postgres -c "ALTER USER postgres PASSWORD 'postgres'" 2>/dev/null || as_pg psql -q -d postgres -c "ALTER USER postgres PASSWORD 'postgres'"
export PGPASSWORD=postgres
psql -q -h 127.0.0.1 -U postgres -d postgres -c "DROP DATABASE IF EXISTS $DB" -c "CREATE DATABASE $DB"
if [ -f schema.sql ]; then
  psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -U postgres -d "$DB" -f schema.sql
fi
