#!/bin/bash
# Builds and tests the WFH page: starts the site (./run.sh) on a fresh database and an empty mail folder, waits until it
# answers (the first request compiles it), runs the xunit tests in tests/ against it, stops the site and exits with their result.
cd "$(dirname "$0")"
DATA=src/SOLVILIX/App_Data
rm -rf "$DATA/SOLVILIX.db" "$DATA/Mail"
./run.sh > "$DATA/run.log" 2>&1 &
SITE=$!
for i in $(seq 90); do
    curl -sf -o /dev/null http://127.0.0.1:8080/stubs/SignIn.aspx && break
    sleep 2
done
dotnet test tests
RESULT=$?
kill $SITE
wait $SITE 2>/dev/null
[ $RESULT = 0 ] || cat "$DATA/run.log"
exit $RESULT
