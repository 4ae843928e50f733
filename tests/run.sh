#!/usr/bin/env bash
# Builds the program and runs the tests against a MariaDB with TLS and the TMDb stand-in, both
# started here on 127.0.0.1 and stopped again at the end. Installs MariaDB where it is missing.
set -euo pipefail
cd "$(dirname "$0")/.."
export PATH="$PATH:/usr/sbin"

if ! command -v mariadbd >/dev/null || ! command -v openssl >/dev/null; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server openssl
fi

work=$(mktemp -d)
chmod 755 "$work"
pids=()
cleanup() { kill "${pids[@]}" 2>/dev/null || true; wait 2>/dev/null || true; rm -rf "$work"; }
trap cleanup EXIT

# MariaDB with a self-signed certificate, so that SslMode=Required connects
openssl req -x509 -newkey rsa:2048 -nodes -days 1 -subj /CN=localhost \
    -keyout "$work/key.pem" -out "$work/cert.pem" 2>/dev/null
chown -R mysql "$work" 2>/dev/null || true
mariadb-install-db --user=mysql --datadir="$work/data" >/dev/null
mariadbd --user=mysql --datadir="$work/data" --socket="$work/mysql.sock" --pid-file="$work/mysql.pid" \
    --bind-address=127.0.0.1 --port=3306 --ssl-cert="$work/cert.pem" --ssl-key="$work/key.pem" \
    >"$work/mariadb.log" 2>&1 &
pids+=($!)
for _ in $(seq 60); do mariadb-admin --socket="$work/mysql.sock" ping >/dev/null 2>&1 && break; sleep 0.5; done
# 'filmbib'@'%' alone would be shadowed by the anonymous ''@'localhost' account
mariadb --socket="$work/mysql.sock" -u root -e \
    "CREATE USER 'filmbib'@'localhost' IDENTIFIED BY 'filmbib'; GRANT ALL ON *.* TO 'filmbib'@'localhost';"

# TMDb stand-in
dotnet build stubs/TmdbStub -v quiet -nologo
dotnet stubs/TmdbStub/bin/Debug/net10.0/TmdbStub.dll --urls http://127.0.0.1:5055 >"$work/stub.log" 2>&1 &
pids+=($!)
export TMDB_BASE_URL=http://127.0.0.1:5055
for _ in $(seq 60); do (exec 3<>/dev/tcp/127.0.0.1/5055) 2>/dev/null && break; sleep 0.5; done

# SettingsManager writes below LocalApplicationData: keep the tests away from a real settings.json
export XDG_DATA_HOME="$work/appdata"

dotnet build src/FilmBibliothek.csproj -nologo
dotnet test tests/FilmBibliothek.Tests -nologo
