#!/usr/bin/env bash
# Buduje całe rozwiązanie (EN, enmarkor, zastępstwa, przykład, testy) i uruchamia testy
# przeciw zastępstwom z stubs/, które uruchamia i potem zatrzymuje.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build ElektronicznyNadawca.slnx
source stubs/start.sh
dotnet test tests/enmarkor.Tests.csproj --no-build
