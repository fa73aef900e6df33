#!/usr/bin/env bash
# Builds both parts, starts the private MariaDB and the sample page (Sample/start.sh), then runs all the tests.
set -euo pipefail
cd "$(dirname "$0")"
Sample/start.sh
dotnet test BackEnd.slnx
