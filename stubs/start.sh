# Dołączane (source) po zbudowaniu rozwiązania: uruchamia w tle zastępstwo e-Nadawca (port 8490, login i hasło test),
# zatrzymywane przy wyjściu skryptu, i rejestruje zastępstwo AcroRd32.
stubs="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
dotnet "$stubs/enadawca/bin/Debug/net10.0/enadawca.dll" >/dev/null &
enadawca_pid=$!
trap 'kill $enadawca_pid 2>/dev/null' EXIT
for i in $(seq 100); do (exec 3<>/dev/tcp/127.0.0.1/8490) 2>/dev/null && break; sleep 0.1; done
bash "$stubs/register-acrord32.sh"
