#!/bin/bash
# Starts the site with start.sh and drives it over HTTP as a browser would: one test a job, checked
# on what the page shows, against the data in src/Northwind.sql.
cd "$(dirname "$0")/.."
work=$(mktemp -d)
setsid bash start.sh > "$work/site.log" 2>&1 &
site=$!
trap 'kill -- -$site; rm -rf "$work"' EXIT
for i in $(seq 60); do curl -sf -o /dev/null http://127.0.0.1:8080/ && break; sleep 1; done

passed=0 failed=0
check() {
    if "${@:2}"; then passed=$((passed + 1)); echo "ok: $1"
    else failed=$((failed + 1)); echo "FAILED: $1"; fi
}
get() { curl -s -b "$work/cookies" -c "$work/cookies" "http://127.0.0.1:8080/$1" > "$work/page"; }
# Posts the last page back to itself with its own state and the given fields.
post() {
    local url=$1 fields=()
    shift
    for name in __VIEWSTATE __EVENTVALIDATION; do
        fields+=(--data-urlencode "$name=$(grep -o "id=\"$name\" value=\"[^\"]*\"" "$work/page" | cut -d'"' -f4)")
    done
    for field; do fields+=(--data-urlencode "$field"); done
    curl -s -b "$work/cookies" -c "$work/cookies" "http://127.0.0.1:8080/$url" "${fields[@]}" > "$work/page"
}
select_options() { sed -n "/name=\"$1\"/,/<\/select>/p" "$work/page" | grep -o '<option[^>]*>[^<]*' | sed 's/.*>//'; }
grid_ids() { sed -n '/GridView1/,/<\/table>/p' "$work/page" | grep -o '^[[:space:]]*<td>[0-9]*</td>' | grep -o '[0-9]*'; }
grid_colour() { grep -o 'GridView1" style="color:[A-Za-z]*' "$work/page" | cut -d: -f2; }
products() { sed -n "s/^INSERT INTO Products .* VALUES (\([0-9]*\), '.*', \([0-9]*\), .*/\1 \2/p" src/Northwind.sql; }
same() { [ "$(echo "$1" | sort)" = "$(echo "$2" | sort)" ]; }

categories=$(sed -n "s/^INSERT INTO Categories .* VALUES ([0-9]*, '\(.*\)');/\1/p" src/Northwind.sql)
get ""
check "the provider lists every category" same "$(select_options 'Provider$ctl00$DropDownList1')" "$categories"
check "with no category chosen the grid lists every product" same "$(grid_ids)" "$(products | cut -d' ' -f1)"
check "the grid's text is black by default" [ "$(grid_colour)" = Black ]

category=$(products | tail -1 | cut -d' ' -f2)
post "" "__EVENTTARGET=Provider\$ctl00\$DropDownList1" "Provider\$ctl00\$DropDownList1=$category"
check "choosing category $category shows its products and no other" \
    same "$(grid_ids)" "$(products | awk -v c="$category" '$2 == c { print $1 }')"

editor='EvledexStandardConConsumerWPConsumer$ctl00$DropDownList1'
get "?edit=1"
check "the editor offers Red, Blue, Green and None" [ "$(select_options "$editor" | tr '\n' ' ')" = "Red Blue Green None " ]
post "Default.aspx?edit=1" "__EVENTTARGET=Provider\$ctl00\$DropDownList1" "Provider\$ctl00\$DropDownList1=$category"
shown=$(grid_ids)
post "Default.aspx?edit=1" "Apply=Apply" "$editor=Red"
check "Apply with Red makes the grid red on that page" [ "$(grid_colour)" = Red ]
check "Apply keeps the chosen category's products" [ "$(grid_ids)" = "$shown" ]
get "?edit=1"
check "the editor opens with the stored colour selected" grep -q '<option selected="selected" value="Red">' "$work/page"
get ""
check "the colour stays on a later visit" [ "$(grid_colour)" = Red ]
get "?edit=1"
post "Default.aspx?edit=1" "Apply=Apply" "$editor=None"
check "Apply with None gives black again" [ "$(grid_colour)" = Black ]

echo "$passed passed, $failed failed"
[ "$failed" = 0 ]
