#!/usr/bin/env python3
# Stand-in for a network receipt printer on a raw port (ESC/POS, as NoDriverPrint sends it).
# Usage: rawprinter.py PORT DIR
# Listens on 127.0.0.1:PORT; each connection is one job, stored as DIR/job-N.bin (the bytes received)
# and DIR/job-N.txt (what a person reads on the paper: GBK text with the ESC/POS commands taken out,
# a raster image shown as "[image WxH]", a cut as "[cut]"). Prints "ready" once it listens.
import os
import socket
import sys


def readable(data):
    out, text, i = [], bytearray(), 0

    def flush():
        out.append(text.decode('gbk', 'replace'))
        text.clear()

    while i < len(data):
        b = data[i]
        if b == 0x1B:  # ESC @ / ESC E n / ESC a n / ESC d n / ESC - n
            op = data[i + 1]
            i += 2 if op == 0x40 else 3
            if op == 0x64:
                flush()
        elif b == 0x1D:  # GS ! n / GS V m / GS v 0 m xL xH yL yH d...
            op = data[i + 1]
            if op == 0x76:
                w, h = data[i + 4] + data[i + 5] * 256, data[i + 6] + data[i + 7] * 256
                out.append('[image %dx%d]' % (w * 8, h))
                i += 8 + w * h
            elif op == 0x56:
                out.append('[cut]')
                i += 3
            else:
                i += 3
        elif b == 0x0A:
            flush()
            i += 1
        else:
            text.append(b)
            i += 1
    if text:
        flush()
    return '\n'.join(out) + '\n'


def main():
    port, folder = int(sys.argv[1]), sys.argv[2]
    os.makedirs(folder, exist_ok=True)
    server = socket.socket()
    server.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    server.bind(('127.0.0.1', port))
    server.listen(5)
    print('ready', flush=True)
    n = 0
    while True:
        conn, _ = server.accept()
        data = bytearray()
        with conn:
            while True:
                chunk = conn.recv(65536)
                if not chunk:
                    break
                data += chunk
        n += 1
        path = os.path.join(folder, 'job-%d' % n)
        with open(path + '.bin', 'wb') as f:
            f.write(data)
        with open(path + '.txt.part', 'w', encoding='utf-8') as f:
            f.write(readable(bytes(data)))
        os.replace(path + '.txt.part', path + '.txt')


if __name__ == '__main__':
    main()
