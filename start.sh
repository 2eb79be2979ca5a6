#!/bin/bash
# Starts the site after the README's build: the SQL Server stand-in on src/Northwind.sql,
# fastcgi-mono-server4 serving src/ at /, and nginx in front of it on 127.0.0.1:8080.
cd "$(dirname "$0")"
mono stubs/SqlServer/bin/Debug/net48/SqlServer.exe src/Northwind.sql &
fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:9000 &
nginx -p "$PWD" -c nginx.conf -g "daemon off;" &
echo "The site is at http://127.0.0.1:8080/"
wait
