#!/usr/bin/env python3
"""Stand-in for the serial scale that the AI component reads (CAS or TianWo frames).

Usage: scale.py DEVICE [tianwo|cas]
DEVICE is the scale's end of a serial line (one end of a socat pty pair). Every 0.2 s the
scale sends its net weight as a frame. Commands on stdin, one a line:
  1.234     gross weight in kg, stable
  u 1.234   gross weight, not stable
  f         over the scale's range
The tare command "<TK>\\t" that arrives on the line is printed and tares the scale: the
gross weight then becomes the tare, so the net weight sent is 0.
"""
import os
import sys
import threading
import time
import tty

dev = sys.argv[1]
fmt = sys.argv[2].lower() if len(sys.argv) > 2 else "tianwo"
fd = os.open(dev, os.O_RDWR | os.O_NOCTTY)
tty.setraw(fd)
scale = {"gross": 0.0, "tare": 0.0, "flag": "S"}


def frame():
    net = scale["gross"] - scale["tare"]
    if fmt == "cas":  # S/U, then 5 digits in grams
        return "%s%05d\r\n" % ("S" if scale["flag"] == "S" else "U", round(net * 1000))
    # SOH STX, flag (S stable, F over range, else not stable), 7 characters of kg, decimals, unit (1 kg)
    return "\x01\x02%s%07.3f31\x03\x04\r\n" % (scale["flag"], net)


def send():
    while True:
        os.write(fd, frame().encode("ascii"))
        time.sleep(0.2)


def receive():
    while True:
        data = os.read(fd, 64)
        print("received %r" % data.decode("ascii", "replace"), flush=True)
        if b"<TK>" in data:
            scale["tare"] = scale["gross"]
            print("tare %.3f" % scale["tare"], flush=True)


threading.Thread(target=send, daemon=True).start()
threading.Thread(target=receive, daemon=True).start()
for line in sys.stdin:
    words = line.split()
    if not words:
        continue
    if words[0] == "f":
        scale["flag"] = "F"
    elif words[0] == "u":
        scale["flag"], scale["gross"] = "U", float(words[1])
    else:
        scale["flag"], scale["gross"] = "S", float(words[0])

