#!/usr/bin/env bash
# Przykład ERP: buduje, uruchamia zastępstwa (e-Nadawca, AcroRd32), kładzie przykładowe en.xml tam,
# gdzie czyta je enclass (LocalApplicationData + "\MarkorNET\en\en.xml"; pod Mono "\" jest częścią nazwy pliku),
# i uruchamia example.exe z podanymi argumentami.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build example/example.csproj -v q
dotnet build stubs/enadawca/enadawca.csproj -v q
source stubs/start.sh
dane="${XDG_DATA_HOME:-$HOME/.local/share}"
mkdir -p "$dane"
cp example/en.xml "$dane\\MarkorNET\\en\\en.xml"
mono example/bin/Debug/net48/example.exe "$@"
