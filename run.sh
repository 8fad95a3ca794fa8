#!/usr/bin/env bash
# 建置並啟動 SysAdmin.Web：SQL Server 替身（127.0.0.1:1433）、fastcgi-mono-server4（127.0.0.1:9000）、nginx（127.0.0.1:8080）
# ./run.sh：執行到 Ctrl-C 為止；./run.sh test：啟動後執行測試，結束時傳回測試結果
set -e
cd "$(dirname "$0")"
dotnet build SysAdmin.Web.slnx -nologo -v q
mkdir -p .run
trap exit INT TERM
trap 'kill $(jobs -p) 2>/dev/null; wait' EXIT
dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll 1433 .run/data &
fastcgi-mono-server4 /applications=/:"$PWD/src/SysAdmin.Web" /socket=tcp:127.0.0.1:9000 &
nginx -c "$PWD/nginx.conf" -p "$PWD/.run" &
for i in $(seq 60); do curl -sf -o /dev/null http://127.0.0.1:8080/FrmTask.aspx && (: </dev/tcp/127.0.0.1/1433) 2>/dev/null && break; sleep 1; done
if [ "$1" = test ]; then dotnet test tests/SysAdmin.Web.Tests --no-build; exit; fi
echo "http://127.0.0.1:8080/FrmTask.aspx（Ctrl-C 結束）"
wait
