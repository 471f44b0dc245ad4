#!/usr/bin/env bash
# Runs a command with stubs/OssServer, the stand-in OSS service, up on this machine, and points
# the setting AppSettings:AliOSS:EndPoint at it.
set -e
dir=$(cd "$(dirname "$0")/OssServer" && pwd)
port=9443
[ -f "$dir/cert.pem" ] || openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=localhost \
    -addext "subjectAltName=DNS:erp-pos.localhost,DNS:localhost" -keyout "$dir/key.pem" -out "$dir/cert.pem" 2> /dev/null
# .NET here does not resolve names under localhost by itself.
grep -q " erp-pos.localhost" /etc/hosts || echo "127.0.0.1 erp-pos.localhost" >> /etc/hosts
cat /etc/ssl/certs/ca-certificates.crt "$dir/cert.pem" > "$dir/trust.pem"
dotnet build "$dir" -v q > /dev/null
dotnet "$dir/bin/Debug/net10.0/OssServer.dll" --urls "https://127.0.0.1:$port" \
    --Kestrel:Certificates:Default:Path="$dir/cert.pem" --Kestrel:Certificates:Default:KeyPath="$dir/key.pem" > /dev/null &
trap "kill $!" EXIT
for i in $(seq 60); do
    (exec 3<> "/dev/tcp/127.0.0.1/$port") 2> /dev/null && break
    sleep 1
done
set +e
SSL_CERT_FILE=$dir/trust.pem AppSettings__AliOSS__EndPoint=localhost:$port "$@"
