#!/bin/sh
# Stand-in for AutoCAD: a process named ACAD (a copy of sleep) that runs until it is stopped by its id.
dir=$(mktemp -d)
cp /bin/sleep "$dir/ACAD"
exec "$dir/ACAD" infinity
