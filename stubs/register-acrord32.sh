#!/usr/bin/env bash
# Rejestruje zastępstwo Acrobat Readera (stubs/AcroRd32) tam, gdzie enclass.Print i MainWindow.Print go szukają:
# domyślna wartość HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\AcroRd32.exe.
# Mono trzyma HKLM w plikach: /etc/mono/registry (albo $MONO_REGISTRY_PATH), klucz = folder z values.xml.
set -euo pipefail
acrord32="$(cd "$(dirname "$0")" && pwd)/AcroRd32"
klucz="${MONO_REGISTRY_PATH:-/etc/mono/registry}/LocalMachine/software/microsoft/windows/currentversion/app paths/acrord32.exe"
mkdir -p "$klucz"
printf '<values>\n<value name=""\ntype="string">%s</value>\n</values>\n' "$acrord32" > "$klucz/values.xml"
echo "AcroRd32.exe -> $acrord32"
