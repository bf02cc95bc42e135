"""A stand-in for the program's licence server, for runs on this machine only.

It serves the app info from its command line and refuses every key and heartbeat: no key ever
passes here. Each request is printed with its license and install headers and its body.
"""
import argparse
import json
from http.server import BaseHTTPRequestHandler, HTTPServer


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        self.log_call(b"")
        if self.path == "/api/app/info":
            self.answer(200, {"code": 200, "announcement": args.announcement, "version": args.version,
                              "downloadUrl": args.download_url, "freeMode": False})
        else:
            self.answer(404, {"code": 404})

    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0))
        self.log_call(body)
        if self.path == "/api/activate":
            try:
                key = json.loads(body).get("key")
            except (ValueError, AttributeError):
                key = None
            error_key = "LicenseUnknown" if isinstance(key, str) and len(key) == 8 else "LicenseInvalidFormat"
            self.answer(403, {"code": 403, "errorKey": error_key})
        elif self.path == "/api/heart":
            self.answer(403, {"code": 403, "errorKey": "LicenseUnknown"})
        else:
            self.answer(404, {"code": 404})

    def log_call(self, body):
        print(self.command, self.path, "X-License-Key:", self.headers.get("X-License-Key"),
              "X-Install-Id:", self.headers.get("X-Install-Id"), body.decode("utf-8", "replace"), flush=True)

    def answer(self, status, payload):
        data = json.dumps(payload).encode()
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def log_message(self, format, *args):
        pass


parser = argparse.ArgumentParser(description=__doc__)
parser.add_argument("port", type=int)
parser.add_argument("--announcement", default="")
parser.add_argument("--version", default="0.0.1")
parser.add_argument("--download-url", default="")
args = parser.parse_args()
HTTPServer(("127.0.0.1", args.port), Handler).serve_forever()
