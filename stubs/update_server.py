#!/usr/bin/env python3
"""Stub of the update server and stand-in of the licence server (both can't be had here).

The programs reach it as an HTTP proxy (http_proxy=http://127.0.0.1:<port>), so it sees the
fixed host names that the code calls:
- update server (updates.example, www.dalnevia.example):
  /backend/fileversion.aspx?file=securebackup answers "securebackup:<version>|..." for the
  release zips Secure_Backup_v<version>.zip found in the served folder, newest first;
  /files/Secure_Backup_v<version>.zip sends that zip.
- licence server (www.licensing.example, www.licenze-server.example): always refuses with an
  HTTP error, so no licence, update or trial is ever granted.
Usage: update_server.py <port> <folder of release zips>
"""
import os
import re
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit

LICENCE_HOSTS = ("www.licensing.example", "www.licenze-server.example")
ZIP_NAME = re.compile(r"^Secure_Backup_v(\d+(?:\.\d+)*)\.zip$")


def versions(folder):
    found = [m.group(1) for m in map(ZIP_NAME.match, os.listdir(folder)) if m]
    return sorted(found, key=lambda v: [int(p) for p in v.split(".")], reverse=True)


class Handler(BaseHTTPRequestHandler):
    folder = "."

    def send(self, code, body, content_type="text/plain"):
        self.send_response(code)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_GET(self):
        url = urlsplit(self.path)
        host = (url.hostname or self.headers.get("Host", "")).split(":")[0].lower()
        if host in LICENCE_HOSTS:
            return self.send(403, b"licence server not available")
        if url.path.lower() == "/backend/fileversion.aspx":
            body = "|".join("securebackup:" + v for v in versions(self.folder))
            return self.send(200, body.encode())
        name = os.path.basename(url.path)
        if url.path.startswith("/files/") and ZIP_NAME.match(name) and os.path.isfile(os.path.join(self.folder, name)):
            with open(os.path.join(self.folder, name), "rb") as f:
                return self.send(200, f.read(), "application/zip")
        self.send(404, b"not found")

    do_POST = do_GET


if __name__ == "__main__":
    Handler.folder = sys.argv[2]
    ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
