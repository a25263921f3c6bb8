#!/usr/bin/env bash
# Installs what is missing from Debian, builds the service into src/bin/ and sets up the stand-in
# HIS database. run.sh and test.sh begin with it.
set -euo pipefail
cd "$(dirname "$0")"
packages="mono-complete mono-fastcgi-server4 nginx-light locales postgresql gcc libinih-dev"
if ! dpkg -s $packages >/dev/null 2>&1; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y $packages
fi
if ! locale -a | grep -qi '^zh_CN.gbk$'; then
    sed -i 's/^# *zh_CN.GBK GBK/zh_CN.GBK GBK/' /etc/locale.gen
    locale-gen
fi
dotnet build src/Backend.csproj
stubs/his.sh
