#!/usr/bin/env bash
# Builds and starts BravaRa against the cloud server at 127.0.0.1 (under Xvfb where there is no display).
set -euo pipefail
cd "$(dirname "$0")"
csharp -e 'Microsoft.Win32.Registry.SetValue(@"HKEY_CURRENT_USER\SOFTWARE\solrebex", "CloudServerIP", "127.0.0.1");'
dotnet build src/BravaRa.csproj
cd src/bin/Debug/net48
export MONO_IOMAP=all
if [ -n "${DISPLAY:-}" ]; then mono BravaRa.exe; else xvfb-run -a mono BravaRa.exe; fi
