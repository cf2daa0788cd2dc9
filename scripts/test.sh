#!/usr/bin/env bash
# Installs what is missing (Debian's mono-complete and postgresql), starts a throwaway PostgreSQL
# and the licence server's stand-in on 127.0.0.1, builds, runs all tests and stops what it started.
set -euo pipefail
cd "$(dirname "$0")/.."

need=()
command -v mono >/dev/null || need+=(mono-complete)
ls /usr/lib/postgresql/*/bin/initdb >/dev/null 2>&1 || need+=(postgresql)
if [ ${#need[@]} -gt 0 ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}" >/dev/null
fi

pgbin=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -n 1)
pgport=${DATAMOVER_TEST_PGPORT:-55432}
work=$(mktemp -d)
as_pg() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi; }
[ "$(id -u)" = 0 ] && chown postgres "$work"
stop() {
  [ -n "${server:-}" ] && kill "$server" 2>/dev/null
  as_pg "$pgbin/pg_ctl" -D "$work/db" -m immediate stop >/dev/null 2>&1 || true
  rm -rf "$work"
}
trap stop EXIT
as_pg "$pgbin/initdb" -D "$work/db" -A trust -U postgres >/dev/null
as_pg "$pgbin/pg_ctl" -D "$work/db" -o "-h 127.0.0.1 -p $pgport -k $work" -l "$work/db.log" -w start >/dev/null

export MONO_IOMAP=all DATAMOVER_TEST_PGPORT=$pgport XDG_CONFIG_HOME=$work/config
dotnet build DataMover.sln -nologo -v:q
dotnet run --no-build --project stubs/LicenseServer --urls http://127.0.0.1:5080 >"$work/server.log" 2>&1 &
server=$!
for _ in $(seq 100); do (echo >/dev/tcp/127.0.0.1/5080) 2>/dev/null && break; sleep 0.3; done
dotnet test DataMover.sln --no-build -nologo
