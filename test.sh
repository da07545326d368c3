#!/usr/bin/env bash
# Builds every part and runs all tests under Mono (windows under Xvfb).
# The last line it prints is "P passed, F failed"; it fails when a test fails.
set -uo pipefail
cd "$(dirname "$0")"
dotnet build Enterprise.slnx -nologo -v q || { echo "0 passed, 1 failed"; exit 1; }
export MONO_IOMAP=all LANG=pt_BR.UTF-8
# Mono's file dialogs reopen the folder they last used, kept in ~/.mono/mwf_config; one from an
# earlier checkout that is gone stops them on a message box that no test answers.
rm -f "$HOME/.mono/mwf_config"
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
saida=$(mktemp)
xvfb-run -a -s "-screen 0 1280x1024x24" mono "$runner" tests/bin/Debug/Tests.dll -noshadow -parallel none "$@" 2>&1 | tee "$saida"
linha=$(grep -o "Total: [0-9]*, Errors: [0-9]*, Failed: [0-9]*, Skipped: [0-9]*" "$saida" | tail -1)
rm -f "$saida"
if [ -z "$linha" ]; then echo "0 passed, 1 failed"; exit 1; fi
read -r total erros falhas pulados <<<"$(echo "$linha" | grep -o "[0-9]*" | tr '\n' ' ')"
echo "$((total - erros - falhas - pulados)) passed, $((erros + falhas)) failed"
[ "$((erros + falhas))" -eq 0 ]
