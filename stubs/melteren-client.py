#!/usr/bin/env python3
"""Stand-in for the melteren client's command listener, to try the service on this machine.

Listens on localhost:7600, prints each command line it receives and answers it with a line
that names the command.
"""
import socketserver


class Command(socketserver.StreamRequestHandler):
    def handle(self):
        for line in self.rfile:
            command = line.decode().strip()
            print(command, flush=True)
            self.wfile.write(f"ok {command}\n".encode())


socketserver.TCPServer.allow_reuse_address = True
socketserver.ThreadingTCPServer(("localhost", 7600), Command).serve_forever()
