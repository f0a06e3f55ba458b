#!/usr/bin/env python3
"""Stand-in for the game's download server, on 127.0.0.1.

Usage: server.py PORT LATEST_VERSION
- PCFolder/PcVersion.php?cBuildVersion=V answers vn (the latest version), v ("1" when V is the latest,
  else "0"), fs (the archive's size in MB) and l (this server's address of the archive).
- Standalones/game.zip is that archive, made at start from stubs/game/ with the files' modes kept.
"""
import http.server
import io
import json
import os
import sys
import urllib.parse
import zipfile

port, latest = int(sys.argv[1]), sys.argv[2]
game = os.path.join(os.path.dirname(os.path.abspath(__file__)), "game")
buffer = io.BytesIO()
with zipfile.ZipFile(buffer, "w", zipfile.ZIP_DEFLATED) as archive:
    for folder, _, files in os.walk(game):
        for name in files:
            path = os.path.join(folder, name)
            archive.write(path, os.path.relpath(path, game))
archive = buffer.getvalue()


class Handler(http.server.BaseHTTPRequestHandler):
    def do_GET(self):
        url = urllib.parse.urlsplit(self.path)
        if url.path == "/PCFolder/PcVersion.php":
            version = urllib.parse.parse_qs(url.query).get("cBuildVersion", [""])[0]
            body = json.dumps({
                "vn": latest,
                "v": "1" if version == latest else "0",
                "fs": str(len(archive) / 1024 / 1024),
                "l": "http://127.0.0.1:%d/Standalones/game.zip" % port,
            }).encode()
        elif url.path == "/Standalones/game.zip":
            body = archive
        else:
            self.send_error(404)
            return
        self.send_response(200)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, format, *args):
        pass


http.server.ThreadingHTTPServer(("127.0.0.1", port), Handler).serve_forever()
