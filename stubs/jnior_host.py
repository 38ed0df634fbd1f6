#!/usr/bin/python3
"""Stand-in for the JNIOR 410 host of Event Manager: a plain replacement for the device, not the device.

WebSocket on 127.0.0.1:80: answers the program's upgrade request, sends it a session id, then sends each line
typed on standard input as a text frame to the program that connected last, and prints each frame it receives.
FTP on 127.0.0.1:21 (Debian's python3-pyftpdlib): writable, rooted at the folder given as first argument
(a new temporary folder if none), which holds flash/www/events.
Usage: /usr/bin/python3 stubs/jnior_host.py [ftp-root]   (as root: ports 80 and 21)
"""
import base64, hashlib, json, os, re, socket, sys, tempfile, threading, uuid
from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import FTPHandler
from pyftpdlib.servers import FTPServer

HOST = "127.0.0.1"
programs = []


def receive(conn, count):
    data = b""
    while len(data) < count:
        chunk = conn.recv(count - len(data))
        if not chunk:
            raise EOFError
        data += chunk
    return data


def read_frame(conn):
    first, second = receive(conn, 2)
    length = second & 127
    if length == 126:
        length = int.from_bytes(receive(conn, 2), "big")
    elif length == 127:
        length = int.from_bytes(receive(conn, 8), "big")
    mask = receive(conn, 4) if second & 128 else bytes(4)
    return bytes(b ^ mask[i % 4] for i, b in enumerate(receive(conn, length))).decode("ascii", "replace")


def send_frame(conn, text):
    data = text.encode("ascii", "replace")
    header = bytes([129, len(data)]) if len(data) < 126 else bytes([129, 126]) + len(data).to_bytes(2, "big")
    conn.sendall(header + data)


def serve(conn):
    try:
        request = b""
        while b"\r\n\r\n" not in request:
            request += receive(conn, 1)
        key = re.search(rb"Sec-WebSocket-Key:\s*(\S+)", request).group(1)
        accept = base64.b64encode(hashlib.sha1(key + b"258EAFA5-E914-47DA-95CA-C5AB0DC85B11").digest())
        conn.sendall(b"HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\n"
                     b"Sec-WebSocket-Accept: " + accept + b"\r\n\r\n")
        programs.append(conn)
        send_frame(conn, json.dumps({"command": "id", "source": "", "value": uuid.uuid4().hex[:8]}))
        while True:
            print(read_frame(conn).replace("\r", "").replace("\n", ""), flush=True)
    except (EOFError, OSError):
        pass
    if conn in programs:
        programs.remove(conn)
    conn.close()


def accept(listener):
    while True:
        threading.Thread(target=serve, args=(listener.accept()[0],), daemon=True).start()


def main():
    root = sys.argv[1] if len(sys.argv) > 1 else tempfile.mkdtemp(prefix="jnior-")
    os.makedirs(os.path.join(root, "flash", "www", "events"), exist_ok=True)
    authorizer = DummyAuthorizer()
    authorizer.add_user("<username>", "<password>", root, perm="elradfmwMT")
    FTPHandler.authorizer = authorizer
    ftp = FTPServer((HOST, 21), FTPHandler)
    threading.Thread(target=ftp.serve_forever, daemon=True).start()

    listener = socket.socket()
    listener.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    listener.bind((HOST, 80))
    listener.listen()
    threading.Thread(target=accept, args=(listener,), daemon=True).start()
    print("JNIOR host stand-in on %s, FTP root %s" % (HOST, root), flush=True)

    for line in sys.stdin:
        if line.strip() and programs:
            send_frame(programs[-1], line.strip())


if __name__ == "__main__":
    main()
