#!/usr/bin/env bash
# Builds the library, its tests and the example, starts what the tests need (Xvfb, MariaDB with
# the tests' database and user) when it is not running, then runs every test under Mono.
set -e
cd "$(dirname "$0")"

export MONO_IOMAP=all
export MONO_EVENTLOG_TYPE="local:$PWD/tests/bin/eventlog"
mkdir -p tests/bin/eventlog

if [ -z "$DISPLAY" ]; then
  export DISPLAY=:99
  if ! kill -0 "$(cat /tmp/.X99-lock 2>/dev/null)" 2>/dev/null; then
    rm -f /tmp/.X99-lock /tmp/.X11-unix/X99
    Xvfb :99 -screen 0 1024x768x24 -noreset -nolisten tcp >/dev/null 2>&1 &
  fi
  for i in $(seq 50); do [ -e /tmp/.X11-unix/X99 ] && break; sleep 0.2; done
fi

if ! mysqladmin ping >/dev/null 2>&1; then
  service mariadb start >/dev/null || { mysqld_safe >/dev/null 2>&1 & }
  for i in $(seq 60); do mysqladmin ping >/dev/null 2>&1 && break; sleep 1; done
fi
mysql -e "CREATE DATABASE IF NOT EXISTS bravevex_tests;
  CREATE USER IF NOT EXISTS 'bravevex'@'localhost' IDENTIFIED BY 'bravevex';
  GRANT ALL ON bravevex_tests.* TO 'bravevex'@'localhost';"

dotnet build tests/bravevex.tests.csproj
dotnet build example/example.csproj

runner="$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')"
runner="$runner/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
set +e
mono "$runner" tests/bin/Debug/net48/bravevex.tests.dll -noshadow | tee tests/bin/results.txt
status=${PIPESTATUS[0]}
# The plain closing line: "N passed, N failed".
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' tests/bin/results.txt |
  while read total errors failed skipped; do
    echo "$((total - errors - failed - skipped)) passed, $((errors + failed)) failed"
  done
exit $status
