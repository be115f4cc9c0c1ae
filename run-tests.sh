#!/usr/bin/env bash
# Builds the four parts and the tests, then runs the tests under Mono inside a virtual display.
set -eu
cd "$(dirname "$0")"
dotnet build tests/SecureBackup.Tests.csproj -nologo -v q
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
export no_proxy=127.0.0.1,localhost
# Actions run commands through cmd.exe: the stand-in in stubs/.
export PATH="$PWD/stubs:$PATH"
log=$(mktemp)
set +e
xvfb-run -a -s "-screen 0 1024x768x24" mono "$runner" tests/bin/Debug/net48/SecureBackup.Tests.dll -noshadow -noappdomain "$@" | tee "$log"
rc=${PIPESTATUS[0]}
set -e
# The closing line CI reads: "N passed, N failed" from xunit's summary.
awk '/=== TEST EXECUTION SUMMARY ===/{s=1} s && /Total:/{for(i=1;i<=NF;i++){if($i=="Total:")t=$(i+1);if($i=="Failed:")f=$(i+1);if($i=="Skipped:")k=$(i+1)}} END{gsub(",","",t);gsub(",","",f);gsub(",","",k);print t-f-k " passed, " f " failed, " k " skipped"}' "$log"
exit $rc
