#!/usr/bin/env bash
# Installs what a new machine lacks (Mono from Debian), builds everything and runs the tests under
# Mono. The tests read the current directory, so they run one at a time.
set -euo pipefail
cd "$(dirname "$0")"

if ! command -v mono >/dev/null || ! command -v gcc >/dev/null; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq --no-install-recommends mono-devel gcc >/dev/null
fi

dotnet build tests/XwaInstallerLibCore.Tests -nologo -v quiet

packages=$(dotnet nuget locals global-packages -l | sed -n 's/^global-packages: //p')
status=0
output=$(mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
    tests/XwaInstallerLibCore.Tests/bin/Debug/net48/XwaInstallerLibCore.Tests.dll -noshadow -parallel none 2>&1) || status=$?
echo "$output"

summary=$(echo "$output" | grep -o 'Total: [0-9]*, Errors: [0-9]*, Failed: [0-9]*, Skipped: [0-9]*' | tail -n 1 | tr -cd '0-9 ')
if [ -n "$summary" ]; then
    read -r total errors failed skipped <<< "$summary"
    echo "$((total - errors - failed - skipped)) passed, $((errors + failed)) failed, $skipped skipped"
fi
exit $status
