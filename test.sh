#!/bin/bash
# Builds everything, starts the broker unless one listens, runs the tests under Mono.
cd "$(dirname "$0")" || exit 1
. ./broker.sh
dotnet build || exit 1
start_broker || exit 1
MONO_IOMAP=all dotnet test --no-build
status=$?
stop_broker
exit $status
