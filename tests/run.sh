#!/bin/bash
# One test a job, through the site as stubs/start serves it, in a temporary working folder.
root=$(cd "$(dirname "$0")/.." && pwd)
cd "$(mktemp -d)"
bash "$root/stubs/start" . > start.log 2>&1 || { cat start.log; exit 1; }
trap 'kill $(cat nginx.pid fastcgi.pid phone.pid) 2>/dev/null' EXIT
site=http://127.0.0.1:8080
passed=0 failed=0
check() { if [ "$2" == "$3" ]; then passed=$((passed + 1)); else failed=$((failed + 1)); printf 'FAILED %s\n got: %s\n want: %s\n' "$1" "$2" "$3"; fi; }
post() { curl -s -w '\n%{content_type}' "$site/Main/$1" "${@:2}"; }
forms() { grep -o -E 'action="[^"]*"|name="[^"]*"' | tr '\n' ' '; }
page='action="/Main/SendSMS" name="apiExtensionId" name="sender" name="recipient" name="message" name="deliveryReportURL" action="/Main/MakeCall" name="apiExtensionId" name="dialed" name="callerId" name="callerDisplayName" name="url" name="errorUrl" '
xml='<?xml version="1.0" encoding="UTF-8"?><Response><Speak>'

for i in $(seq 120); do curl -sf "$site/" > index.html && break; sleep 1; done
check "GET / shows both forms" "$(forms < index.html)" "$page"

check "SendSMS answers the page" "$(post SendSMS -d apiExtensionId=100 -d sender=Ann -d recipient=555 --data-urlencode 'message=Hi & bye now' --data-urlencode 'deliveryReportURL=http://127.0.0.1:8080/Main/HandleDeliveryReport?a=1&b=2' | forms)" "$page"
check "SendSMS reaches the phone system" "$(grep '^Command SendSms;' phone.log)" "Command SendSms; ApiExtension: 100; Sender: Ann; Recipient: 555; Message: Hi & bye now; DeliveryReportURL: http://127.0.0.1:8080/Main/HandleDeliveryReport?a=1&b=2"

post MakeCall -d apiExtensionId=101 -d dialed=556 -d callerId=557 --data-urlencode 'callerDisplayName=Ann & Bob' -d url=http://127.0.0.1:8080/Main/OutGoingCallResponse -d errorUrl=http://127.0.0.1:8080/Main/HandleError > /dev/null
check "MakeCall reaches the phone system" "$(grep '^Command Call;' phone.log)" "Command Call; Dialed: 556; ApiExtension: 101; CallerId: 557; CallerDisplayName: Ann & Bob; Url: http://127.0.0.1:8080/Main/OutGoingCallResponse; ErrorUrl: http://127.0.0.1:8080/Main/HandleError"

check "ReceiveCall greets the caller" "$(post ReceiveCall --data-urlencode 'caller=Ann <1> & Bob')" "$xml"$'Hello Ann &lt;1&gt; &amp; Bob!</Speak></Response>\ntext/xml'

post ReceiveSMS -d notificationName=IncomingSMS -d sender=555 -d recipient=100 -d iD=1 -d apiExtension=100 -d message=first > /dev/null
post ReceiveSMS -d notificationName=IncomingSMS -d sender=556 -d recipient=100 -d iD=2 -d apiExtension=100 --data-urlencode 'message=second one' > /dev/null
check "ReceiveSMS appends each message" "$(cat 'c:\IncomingMessages.txt')" $'NotificationName:IncomingSMS;Sender:555;Recipient:100;ID:1;ApiExtension:100;Message:first\nNotificationName:IncomingSMS;Sender:556;Recipient:100;ID:2;ApiExtension:100;Message:second one'

check "OutGoingCallResponse names the weekday" "$(post OutGoingCallResponse -d x=1)" "$xml"'Hello this is a test call on '"$(LC_ALL=C date +%A)"$'. </Speak></Response>\ntext/xml'

post HandleDeliveryReport -d notificationName=DeliveryReport -d delivered=true -d iD=3 -d apiExtension=100 > /dev/null
check "HandleDeliveryReport appends the report" "$(cat 'c:\deliveryReport.txt')" "NotificationName:DeliveryReport;Delivered:true;ID:3;ApiExtension:100"

post HandleError -d code=404 --data-urlencode 'message=Not found' > /dev/null
check "HandleError appends the error" "$(cat 'c:\callErrors.txt')" "Code:404;Message:Not found"

kill "$(cat phone.pid)"; sleep 1
check "SendSMS without the phone system answers an error" "$(curl -s -o /dev/null -w '%{http_code}' "$site/Main/SendSMS" -d message=lost)" 500

echo "$passed passed, $failed failed"
[ "$failed" == 0 ]
