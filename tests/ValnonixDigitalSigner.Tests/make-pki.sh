#!/bin/bash
# Makes the test PKI in folder $1: ca.cer/ca.key, a CA named as the signer's prodCA; user.cer and
# user.pfx (PIN 1234), the user's signing certificate from that CA; other.cer, a signing
# certificate from another CA. Certificates are DER; the PFX is one Mono opens.
set -e
cd "$1"
ext() { printf "keyUsage=critical,%s\nsubjectKeyIdentifier=hash\nauthorityKeyIdentifier=keyid\n" "$1" > ext.cnf; }
ca() { openssl req -x509 -newkey rsa:2048 -nodes -keyout "$1.key" -subj "$2" -days 3650 -out "$1.pem" 2>/dev/null; }
user() {
  openssl req -newkey rsa:2048 -nodes -keyout "$1.key" -subj "$3" -out "$1.csr" 2>/dev/null
  ext digitalSignature
  openssl x509 -req -in "$1.csr" -CA "$2.pem" -CAkey "$2.key" -set_serial "0x$(openssl rand -hex 8)" -days 365 -extfile ext.cnf -out "$1.pem" 2>/dev/null
  openssl x509 -in "$1.pem" -outform DER -out "$1.cer"
}
ca ca "/O=Valnonix/CN=Valnonix CA 3"
openssl x509 -in ca.pem -outform DER -out ca.cer
user user ca "/C=SG/O=Valnonix/OU=Signers/CN=Test User"
openssl pkcs12 -export -in user.pem -inkey user.key -passout pass:1234 -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1 -out user.pfx
ca otherca "/O=Other/CN=Other CA"
user other otherca "/O=Other/CN=Other User"
