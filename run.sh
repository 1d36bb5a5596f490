#!/usr/bin/env bash
# Builds Pub_Class with its stand-ins (stubs/) and runs the tests (bash run.sh) or the example (bash run.sh example).
set -euo pipefail
cd "$(dirname "$0")"
if ! command -v mono >/dev/null || ! command -v xvfb-run >/dev/null || ! command -v gcc >/dev/null; then
	apt-get update
	DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete xvfb xauth gcc
fi
mkdir -p build
gcc -shared -fPIC -O2 -o build/libkernel32.so stubs/kernel32/kernel32.c
export LD_LIBRARY_PATH=$PWD/build${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}
dotnet build stubs/SqlServer -o build/SqlServer
if [ "${1:-test}" = example ]; then port=14330; data=build/data; else port=0; data=$(mktemp -d); fi
rm -f build/sqlserver.out
dotnet build/SqlServer/SqlServer.dll "$port" "$data" sa HXErp > build/sqlserver.out &
server=$!
trap 'kill $server' EXIT
for i in $(seq 100); do [ -s build/sqlserver.out ] && break; sleep 0.2; done
export SQL_PORT=$(head -1 build/sqlserver.out)
if [ "${1:-test}" = example ]; then
	dotnet build example -o build/example
	cd example && mono ../build/example/Example.exe
else
	xvfb-run -a dotnet test tests
fi
