#!/usr/bin/env bash
# Собирает все проекты и запускает тесты (xunit.console под Mono, окна под Xvfb).
# BUILD_ROOT задаёт папку для bin/ и obj/ (по умолчанию — корень репозитория); аргументы уходят xunit.console.
set -eo pipefail
cd "$(dirname "$0")"
root="${BUILD_ROOT:-$PWD/}"
dotnet build Rallatro.sln -nologo -v q -p:BuildRoot="$root"
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
export MONO_IOMAP=all
xvfb-run -a -s "-screen 0 1280x1024x24" mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
    "$root/bin/Rallatro.Tests/Rallatro.Tests.dll" -noshadow -parallel none "$@"
