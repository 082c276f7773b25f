#!/usr/bin/env bash
# Runs the agent here: builds it and the stand-ins, starts the SQL Server stand-in and the
# clinic-agent API stand-in on loopback, puts stubs/GaltaNor.exe.config beside GaltaNor.exe, and runs
# the service under mono-service. Its event log is written as one file per entry under $EVENTS.
# Ctrl-C or SIGTERM stops the service (OnStop) and the stand-ins.
set -eu
cd "$(dirname "$0")/.."
EVENTS=${EVENTS:-/tmp/galtanor-events}
for project in src stubs/sqlserver stubs/clinicapi; do
    dotnet build -nologo -v q "$project"
done
bin=src/bin/Debug/net48
cp stubs/GaltaNor.exe.config "$bin/GaltaNor.exe.config"
mono stubs/sqlserver/bin/Debug/net48/SqlServerStub.exe 14330 bpsrawdata stand-in &
sql=$!
mono stubs/clinicapi/bin/Debug/net48/ClinicApiStub.exe http://127.0.0.1:18080/api admin.stand-in DRA,DRB 1.0.0.0 &
api=$!
sleep 2
MONO_EVENTLOG_TYPE=local:$EVENTS mono-service --no-daemon -l:/tmp/galtanor.lock "$bin/GaltaNor.exe" &
service=$!
trap 'kill -TERM $service; wait $service' INT TERM
wait $service || true
kill $sql $api 2>/dev/null || true
