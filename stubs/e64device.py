#!/usr/bin/python3
"""Stand-in for the e64 gateway's HTTP and FTP interface, for tests and tries; not the device.

HTTP on 127.0.0.1:80 answers the version read, the manufacturer read and the reset;
FTP on 127.0.0.1:21 (pyftpdlib) takes uploads from ADMIN into the upload folder.
Point the tool's address at 127.0.0.1. Ports 80 and 21 need root.
"""
import argparse
import os
import tempfile
import threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlparse

from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import FTPHandler
from pyftpdlib.servers import FTPServer

# The password that e64Context sends.
PASSWORD = '<device-password>'

parser = argparse.ArgumentParser()
parser.add_argument('--version', default='08030100', help='hex version reply (RSI, revision, subversion)')
parser.add_argument('--manufacturer', default='0064', help='hex manufacturer reply')
parser.add_argument('--upload', default=None, help='upload folder (default: a new temp folder)')
args = parser.parse_args()
upload = args.upload or tempfile.mkdtemp(prefix='e64upload')
os.makedirs(upload, exist_ok=True)

REPLIES = {
    'FCC352014100010001': args.version + '\n',
    'FCC352010C00010001': args.manufacturer + '\n',
    'F6C35101DA000100011A0000': '',
}


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        f = parse_qs(urlparse(self.path).query).get('f', [''])[0]
        if f not in REPLIES:
            self.send_error(404)
            return
        body = REPLIES[f].encode()
        self.send_response(200)
        self.send_header('Content-Type', 'text/plain')
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        self.wfile.write(body)


authorizer = DummyAuthorizer()
authorizer.add_user('ADMIN', PASSWORD, upload, perm='elradfmw')
FTPHandler.authorizer = authorizer
ftp = FTPServer(('127.0.0.1', 21), FTPHandler)
http = ThreadingHTTPServer(('127.0.0.1', 80), Handler)
threading.Thread(target=http.serve_forever, daemon=True).start()
print('upload folder:', upload, flush=True)
ftp.serve_forever()
