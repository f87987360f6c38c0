#!/usr/bin/env bash
# 构建控件库与替代实现并放进 example/bin，然后启动 fastcgi-mono-server4（127.0.0.1:9088）
# 与前面的 nginx（http://127.0.0.1:8088/）。两者的 PID 写在 example/.run/*.pid 中，
# 停止：kill $(cat example/.run/*.pid)
set -e
here=$(cd "$(dirname "$0")" && pwd)
export MONO_IOMAP=all
dotnet build "$here/../src/TPI.Web.UI.WebControls.csproj" -nologo -v q -o "$here/bin" > /dev/null
mkdir -p "$here/.run"
cd "$here"
nohup fastcgi-mono-server4 --applications=/:"$here" --socket=tcp:127.0.0.1:9088 > .run/fastcgi.log 2>&1 < /dev/null &
echo $! > .run/fastcgi.pid
nohup nginx -p "$here" -c "$here/nginx.conf" -g "pid .run/nginx-master.pid;" > .run/nginx.log 2>&1 < /dev/null &
echo $! > .run/nginx.pid
for i in $(seq 1 120); do
	if curl -sf -o /dev/null http://127.0.0.1:8088/CNKIFullTextDown/PubDownLoad.aspx; then
		echo "http://127.0.0.1:8088/ (PID $(cat .run/fastcgi.pid) $(cat .run/nginx.pid))"
		exit 0
	fi
	sleep 1
done
echo "站点没有启动，见 $here/.run/" >&2
exit 1
