#!/usr/bin/env bash
# Builds and starts BravaRa against the cloud server stand-in on 127.0.0.1 (under Xvfb where there
# is no display), then runs the stand-in in the foreground: each line typed is sent to the client.
set -euo pipefail
cd "$(dirname "$0")"
PORT=${1:-7200}
csharp -e "Microsoft.Win32.Registry.SetValue(@\"HKEY_CURRENT_USER\\SOFTWARE\\solrebex\", \"CloudServerIP\", \"127.0.0.1\"); Microsoft.Win32.Registry.SetValue(@\"HKEY_CURRENT_USER\\SOFTWARE\\solrebex\", \"CloudServerPort\", \"$PORT\");"
dotnet build src/BravaRa.csproj
# Printing needs cupsd (./test.sh installs it and the printer "PDF"): start it unless one answers.
for i in $(seq 30); do lpstat -r | grep -q "is running" && break; $([ "$(id -u)" = 0 ] || echo sudo) cupsd || sleep 1; done
export MONO_IOMAP=all
RUN=(mono BravaRa.exe)
[ -n "${DISPLAY:-}" ] || RUN=(xvfb-run -a "${RUN[@]}")
# In a session of its own, the program keeps running when the stand-in is stopped with Ctrl-C.
(cd src/bin/Debug/net48 && setsid "${RUN[@]}") &
python3 stubs/cloud_server.py "$PORT"
