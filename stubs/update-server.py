#!/usr/bin/env python3
"""Stand-in for the melteren update server, to try the service on this machine.

Usage: update-server.py FOLDER VERSION PORT
Zips FOLDER into update.zip, writes upd-list.xml.gz listing that archive under VERSION,
and serves both over HTTP on 127.0.0.1:PORT until stopped.
"""
import functools, gzip, http.server, os, shutil, sys, tempfile

folder, version, port = sys.argv[1], sys.argv[2], int(sys.argv[3])
root = tempfile.mkdtemp(prefix="update-server-")
shutil.make_archive(os.path.join(root, "update"), "zip", folder)
with gzip.open(os.path.join(root, "upd-list.xml.gz"), "wt") as f:
    f.write(f'<updates><update version="{version}" url="http://127.0.0.1:{port}/update.zip"/></updates>\n')
handler = functools.partial(http.server.SimpleHTTPRequestHandler, directory=root)
print(f"serving {folder} as {version} on http://127.0.0.1:{port}/", flush=True)
http.server.HTTPServer(("127.0.0.1", port), handler).serve_forever()
