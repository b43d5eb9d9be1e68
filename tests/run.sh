#!/usr/bin/env bash
# Runs the built PollModel.exe under mono against instruments made in a fresh SICL_BUS folder.
exe=$(dirname "$0")/../bin/Debug/net48/PollModel.exe
export SICL_BUS=$(mktemp -d)
passed=0 failed=0

# poll STDIN ARGS...: runs the poller; its stdout, stderr and exit code land in $out, $err, $rc.
poll()
{
    local input=$1
    shift
    out=$(mono "$exe" "$@" 2>"$SICL_BUS.err" <"$input")
    rc=$?
    err=$(cat "$SICL_BUS.err")
}

# Standard input held open, so that polling goes on through I/O errors.
held()
{
    exec sleep 60 2>/dev/null
}

check()
{
    if [ "$2" = "$3" ]; then passed=$((passed + 1)); else failed=$((failed + 1)); echo "FAIL $1: '$2' is not '$3'"; fi
}

echo 'ACME,B1500A,0,1.0' >"$SICL_BUS/gpib0,17"
echo 'ACME,4156C,0,1.0' >"$SICL_BUS/gpib0,5"
echo 'ACME,4155C,0,1.0' >"$SICL_BUS/hpib7,3"
poll /dev/null
check "first family" "$out $rc" "B1500A 0"
poll /dev/null gpib0 5
check "second family" "$out $rc" "4156C 0"
poll /dev/null hpib7 3
check "name with no SICL name" "$out $rc" "4155C 0"

echo 'ACME,X9,0,1.0' >"$SICL_BUS/gpib0,6"
echo 'ACME,B1500A,0' >"$SICL_BUS/gpib0,7"
for address in 6 7; do
    poll <(held) GPIB0 $address 0 1 600
    check "unknown reply at $address" "$err $rc" "$(cat "$SICL_BUS/gpib0,$address") 255"
done

(sleep 2; echo 'ACME,B1500A,0,1.0' >"$SICL_BUS/gpib0,8") &
poll <(held) GPIB0 8 0 1 30
check "powers up while polling" "$out $rc" "B1500A 0"

poll <(held) GPIB0 9 0 1 2
check "grace runs out" "$err $rc" "GPIB error at gpib0,9: iclear error 2 255"
poll <(held) GPIB0 9 0 1 0
check "zero grace" "$err $rc" "GPIB error at GPIB0,9: Unknown 255"

poll <(sleep 2; echo) GPIB0 9 0 1 600
check "key press" "$out $err $rc" "  0"

rm -r "$SICL_BUS" "$SICL_BUS.err"
echo "$passed passed, $failed failed"
[ "$failed" = 0 ]
