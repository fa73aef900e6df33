#!/usr/bin/env bash
# Builds the project, starts a private MariaDB on 127.0.0.1:3307 with its data in .data/,
# loads the sample's schema and serves Default.aspx with fastcgi-mono-server4 behind nginx.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
sample=$root/Sample
data=$root/.data
socket=$data/mysql.sock
mkdir -p "$data"

dotnet build "$sample/Sample.csproj" -nologo -v q

if [ ! -d "$data/mysql" ]; then
    mariadb-install-db --no-defaults --user=root --datadir="$data/mysql" > "$data/install.log"
fi
if ! mariadb-admin --no-defaults --socket="$socket" ping > /dev/null 2>&1; then
    # the page names its table both Customers and customers
    mariadbd --no-defaults --user=root --datadir="$data/mysql" --socket="$socket" \
        --bind-address=127.0.0.1 --port=3307 --lower-case-table-names=1 > "$data/mariadb.log" 2>&1 &
    for i in $(seq 30); do
        mariadb-admin --no-defaults --socket="$socket" ping > /dev/null 2>&1 && break
        sleep 1
    done
fi
# the anonymous local users shadow a user made only for '%', so the user is made for localhost too
mariadb --no-defaults --socket="$socket" <<'SQL'
create database if not exists sample;
create user if not exists 'sample'@'localhost' identified by 'sample';
create user if not exists 'sample'@'%' identified by 'sample';
grant all on sample.* to 'sample'@'localhost';
grant all on sample.* to 'sample'@'%';
SQL
mariadb --no-defaults --socket="$socket" sample < "$sample/schema.sql"

[ -f "$data/fastcgi.pid" ] && kill "$(cat "$data/fastcgi.pid")" 2> /dev/null || true
[ -f "$data/nginx.pid" ] && kill "$(cat "$data/nginx.pid")" 2> /dev/null || true
sleep 1
fastcgi-mono-server4 /applications=/:"$sample/src" /socket=tcp:127.0.0.1:9000 > "$data/fastcgi.log" 2>&1 &
echo $! > "$data/fastcgi.pid"
nginx -p "$sample" -c nginx.conf -e "$data/nginx-error.log"

# the first request compiles the page
url=http://127.0.0.1:8080/Default.aspx
for i in $(seq 60); do
    curl -sf -o /dev/null "$url" && break
    sleep 2
done
curl -sf -o /dev/null "$url"
echo "The sample page is at $url"
