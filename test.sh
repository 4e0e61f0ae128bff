#!/usr/bin/env bash
# Builds BralaZa.sln and runs every test under Mono and Xvfb (the README's test command).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build BralaZa.sln -nologo -v q
export LANG=ru_RU.UTF-8 MONO_IOMAP=all
xml=$(mktemp)
rc=0
xvfb-run -a mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
  tests/BralaZa.Tests/bin/Debug/net48/BralaZa.Tests.dll -parallel none -xml "$xml" "$@" || rc=$?
# The closing line in the plain form: "N passed, N failed".
sed -n 's/.*<assembly [^>]*passed="\([0-9]*\)" failed="\([0-9]*\)".*/\1 passed, \2 failed/p' "$xml"
rm -f "$xml"
exit $rc
