#!/bin/bash
# Starts the WFH page on http://127.0.0.1:8080/Transactions/TA_UI_Transactions_WFHAdd.aspx: the mail receiver (mails land in
# src/SOLVILIX/App_Data/Mail/new), fastcgi-mono-server4 for src/SOLVILIX and nginx in front of it. Stopping it stops all three.
set -e
cd "$(dirname "$0")"
SITE=$PWD/src/SOLVILIX
DATA=$SITE/App_Data
[ -f "$DATA/SOLVILIX.db" ] || sqlite3 "$DATA/SOLVILIX.db" < "$DATA/SOLVILIX.sql"
RUN=$(mktemp -d)
cat > "$RUN/nginx.conf" <<CONF
daemon off;
pid $RUN/nginx.pid;
error_log $RUN/error.log;
events {}
http {
    access_log off;
    client_body_temp_path $RUN;
    server {
        listen 127.0.0.1:8080;
        root $SITE;
        location / {
            fastcgi_pass 127.0.0.1:9000;
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
        }
    }
}
CONF
trap 'kill $(jobs -p) 2>/dev/null; rm -rf "$RUN"' EXIT
/usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:2525 -c aiosmtpd.handlers.Mailbox "$DATA/Mail" &
fastcgi-mono-server4 /applications=/:"$SITE"/ /socket=tcp:127.0.0.1:9000 &
nginx -c "$RUN/nginx.conf" &
wait
