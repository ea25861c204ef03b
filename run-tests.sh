#!/usr/bin/env bash
# Builds every part of the solution and runs the xunit tests under Mono (and Xvfb for the forms).
set -uo pipefail
cd "$(dirname "$0")"
dotnet build DataWorks.slnx -nologo -v q || exit 1
gcc -shared -fPIC -o tests/bin/ptyshim.so tests/pty/ptyshim.c -ldl || exit 1
# The database tests need a private MariaDB server.
command -v mariadbd >/dev/null || { echo "MariaDB is not installed (mariadb-server)"; exit 1; }
dbenv=$(db/start-db.sh) || exit 1; eval "$dbenv"
export MONO_IOMAP=all LD_PRELOAD="$PWD/tests/bin/ptyshim.so"
log=$PWD/tests/bin/xunit.log
# A run that hangs gets Mono's thread dump (SIGQUIT) and is ended; the test left unfinished is named below.
xunit=~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
# Mono keeps per-user state under HOME (the file dialog's last folder, which may no longer exist):
# each run starts from an empty one.
home=$(mktemp -d)
(cd tests/bin/Debug/net48 && HOME=$home xvfb-run -a timeout -s QUIT -k 10 600 mono "$xunit" Tests.dll -parallel none -verbose) </dev/null >"$log" 2>&1
rc=$?
rm -rf "$home"
unset LD_PRELOAD
grep -v '\[STARTING\]\|\[FINISHED\]' "$log"
names() { sed -n "s/.*[ \"]\(Tests\.[^[]*\) \[$1\].*/\1/p" "$log" | sort; }
comm -23 <(names STARTING) <(names FINISHED) | sed 's/^/Unfinished (hung): /'
sum=$(grep -o 'Total: [0-9]*, Errors: [0-9]*, Failed: [0-9]*, Skipped: [0-9]*' "$log" | tail -1)
[ -z "$sum" ] && { echo "0 passed, 1 failed"; exit 1; }
read -r t e f s <<<"$(echo "$sum" | tr -dc '0-9 ' | tr -s ' ')"
echo "$((t - e - f - s)) passed, $((e + f)) failed"
[ "$rc" -eq 0 ] && [ "$((e + f))" -eq 0 ] && [ "$t" -gt 0 ]
