#!/usr/bin/env python3
"""Stand-in for a CY scale on UDP (ScaleModelCyBLL). Listens on 127.0.0.1:5001 (or the port
given); answers the handshake (an item with id "1" and no name) with a JSON BaseResult, keeps
each item it then receives (JSON Tb_Shopsp) and, at the end marker (an item without id),
records them as "ip <TAB> code <TAB> name <TAB> price in cents <TAB> unit" (kg or pcs) in
$SCALE_STUB_DIR/cy.txt. Prints "ready" once listening."""
import json, os, socket, sys
from decimal import Decimal, ROUND_HALF_UP

ip, port = "127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 5001
sock = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
sock.bind((ip, port))
print("ready", flush=True)
goods = []
while True:
    data, peer = sock.recvfrom(65535)
    try:
        item = json.loads(data.decode("utf-8"))
    except ValueError:
        sock.sendto(json.dumps({"Success": False, "Message": ["bad data"]}).encode("utf-8"), peer)
        continue
    if item.get("id") == "1" and not item.get("mc"):
        goods = []
        sock.sendto(json.dumps({"Success": True, "Message": ["connected"]}).encode("utf-8"), peer)
    elif not item.get("id"):
        with open(os.path.join(os.environ.get("SCALE_STUB_DIR") or ".", "cy.txt"), "a", encoding="utf-8") as out:
            for g in goods:
                cents = (Decimal(str(g["dj_ls"])) * 100).quantize(Decimal(1), ROUND_HALF_UP)
                out.write("\t".join([ip, g["barcode"], g["mc"], str(cents), "kg" if g["flag_czfs"] == 1 else "pcs"]) + "\n")
        goods = []
    else:
        goods.append(item)
