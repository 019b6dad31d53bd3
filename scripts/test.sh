#!/usr/bin/env bash
# Starts the program as scripts/start.sh does, runs the tests against it, then stops it.
set -uo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
"$root/scripts/start.sh" || exit 1
dotnet test "$root/CustomerBookingAPI.sln" -nologo
status=$?
"$root/scripts/stop.sh"
exit $status
