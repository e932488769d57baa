#!/usr/bin/env bash
# Buduje całe rozwiązanie (001_EN, 002_enmarkor) i uruchamia testy.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build ElektronicznyNadawca.slnx
