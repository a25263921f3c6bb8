#!/usr/bin/env bash
# Builds, sets up the stand-in HIS database and runs the tests under the code page the code is
# written for (936, here zh_CN.GBK).
set -euo pipefail
cd "$(dirname "$0")"
./setup.sh
LANG=zh_CN.GBK DOTNET_CLI_UI_LANGUAGE=en dotnet test tests/Backend.Tests
