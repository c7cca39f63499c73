#!/usr/bin/env bash
# Installs what is missing (Debian packages, the CUPS printer "PDF"), builds and runs the tests.
set -euo pipefail
cd "$(dirname "$0")"
SUDO=$([ "$(id -u)" = 0 ] || echo sudo)
PACKAGES="mono-complete xvfb xauth libgdiplus wkhtmltopdf cups cups-client printer-driver-cups-pdf fonts-noto-cjk"
if ! dpkg -s $PACKAGES >/dev/null 2>&1; then
    $SUDO apt-get update
    $SUDO env DEBIAN_FRONTEND=noninteractive apt-get install -y $PACKAGES
fi
# Start cupsd unless one answers: a process of that name may be a leftover that no longer does.
for i in $(seq 30); do lpstat -r | grep -q "is running" && break; $SUDO cupsd || sleep 1; done
lpstat -p PDF >/dev/null 2>&1 || $SUDO lpadmin -p PDF -v cups-pdf:/ -P /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd -E
$SUDO lpadmin -d PDF
MONO_IOMAP=all xvfb-run -a dotnet test tests/BravaRa.Tests.csproj
