#!/bin/bash
# Builds the example message service and runs it once from the console (-s) against the broker,
# which it starts as test.sh does unless one already listens; then shows the service's log.
cd "$(dirname "$0")" || exit 1
. ./broker.sh
dotnet build example || exit 1
start_broker || exit 1
MONO_IOMAP=all mono example/bin/Debug/net48/MessageService.exe -s
status=$?
stop_broker
[ $status -eq 0 ] || exit $status
grep -h "sent event" "example/bin/Debug/net48/Log/$(date +%Y-%m)/$(date +%d)OperationHintMemorize.text"
