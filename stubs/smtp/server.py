# Stand-in for the feedback mail server: SMTP with STARTTLS on localhost:587, any login, maildir data/mail.
import os, ssl, subprocess, time
from aiosmtpd.controller import Controller
from aiosmtpd.handlers import Mailbox
from aiosmtpd.smtp import AuthResult

data = os.path.join(os.path.dirname(os.path.abspath(__file__)), "data")
cert, key = data + "/cert.pem", data + "/key.pem"
if not os.path.exists(cert):
    os.makedirs(data, exist_ok=True)
    subprocess.run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "3650", "-subj", "/CN=localhost/OU=" + os.urandom(4).hex(),
                    "-addext", "subjectAltName=DNS:localhost", "-keyout", key, "-out", cert], check=True)
    subprocess.run(["cert-sync", "--user", cert], check=True)
tls = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
tls.minimum_version = ssl.TLSVersion.TLSv1
tls.set_ciphers("DEFAULT@SECLEVEL=0")
tls.load_cert_chain(cert, key)
Controller(Mailbox(data + "/mail"), hostname="127.0.0.1", port=587, tls_context=tls,
           authenticator=lambda *args: AuthResult(success=True)).start()
while True:
    time.sleep(3600)
