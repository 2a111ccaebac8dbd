#!/usr/bin/env bash
# Собирает и запускает клиент с заглушкой сервера и плагином настройки GSM-контроллеров.
# Окно открывается на $DISPLAY, а если его нет — под xvfb-run.
set -eo pipefail
cd "$(dirname "$0")"
dotnet build Rallatro.sln -nologo -v q
export MONO_IOMAP=all
if [ -n "${DISPLAY:-}" ]; then
    exec mono bin/Rallatro.exe "$@"
else
    exec xvfb-run -a -s "-screen 0 1280x1024x24" mono bin/Rallatro.exe "$@"
fi
