#!/usr/bin/env python3
# Stand-in for the GA internal-control voucher interface (the remote finance system 008's GA_ExternalServer posts
# vouchers to): listens on 127.0.0.1:8089, checks that a voucher (JSON) arrived and answers as the interface does,
# {"errorCode":"0","errorString":"..."}; an unreadable voucher gets errorCode "1". Web/WebPage/Project/Configs.xml points here.
import json
from http.server import BaseHTTPRequestHandler, HTTPServer


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        try:
            json.loads(body.decode("utf-8"))
            answer = {"errorCode": "0", "errorString": "成功"}
        except ValueError:
            answer = {"errorCode": "1", "errorString": "凭证格式错误"}
        data = json.dumps(answer, ensure_ascii=False).encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


HTTPServer(("127.0.0.1", 8089), Handler).serve_forever()
