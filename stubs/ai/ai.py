#!/usr/bin/env python3
"""Stand-in for the AI recognition engine at ai_host (HTTP) and its licence centre.

Usage: ai.py [PORT [STORE]]
Listens on 127.0.0.1:PORT (0 or none: a free port) and prints "port N" once it listens.
What it has learned is kept in STORE (JSON, read at start) when given.
Every call is a POST of JSON to /<method>; every answer is JSON with code (0 = done) and msg.
  recognize {image: base64 BMP, count}  -> feature of the image (colour histogram, 4 levels a
            channel) and the learned names ranked by similarity (histogram intersection, best
            sample of each name): ctg (names), top5 ([confidence, name]), the best five
  add       {name, feature}             -> learns a sample for the name
  reinforce {name, feature}             -> adds a sample to a name already learned
  delete    {skus, keep}                -> forgets the names' samples; keep: at most that many
            samples stay (the oldest go)
  register {sn}, active {license}       -> the licence centre: always refuses
"""
import base64
import json
import struct
import sys
import threading
import time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

LEVELS = 4
store = sys.argv[2] if len(sys.argv) > 2 else None
samples = []  # {name, feature, time, how}
lock = threading.Lock()
if store:
    try:
        with open(store, encoding="utf-8") as f:
            samples = json.load(f)
    except FileNotFoundError:
        pass


def save():
    if store:
        with open(store, "w", encoding="utf-8") as f:
            json.dump(samples, f, ensure_ascii=False)


def features(bmp):
    """Share of the pixels in each colour bin, from an uncompressed 24/32-bit BMP."""
    if bmp[:2] != b"BM":
        raise ValueError("不是BMP图片")
    offset, = struct.unpack_from("<I", bmp, 10)
    width, height = struct.unpack_from("<ii", bmp, 18)
    bpp, = struct.unpack_from("<H", bmp, 28)
    step, row = bpp // 8, (width * bpp + 31) // 32 * 4
    hist = [0] * LEVELS ** 3
    for y in range(abs(height)):
        p = offset + y * row
        for x in range(width):
            b, g, r = bmp[p:p + 3]
            p += step
            hist[(r * LEVELS // 256 * LEVELS + g * LEVELS // 256) * LEVELS + b * LEVELS // 256] += 1
    return [round(c / (width * abs(height)), 4) for c in hist]


def parse(feature):
    values = [float(v) for v in str(feature).split(",")]
    if len(values) != LEVELS ** 3:
        raise ValueError("特征长度错误")
    return values


def recognize(req):
    if not req.get("image"):
        return {"code": 1, "msg": "无图片"}
    feature = features(base64.b64decode(req["image"]))
    best = {}
    with lock:
        for s in samples:
            sim = sum(min(a, b) for a, b in zip(feature, s["feature"]))
            best[s["name"]] = max(sim, best.get(s["name"], 0))
    ranked = sorted(((v, k) for k, v in best.items() if v > 0), reverse=True)[:5]
    return {"code": 0, "msg": "识别完成", "feature": ",".join("%.4f" % v for v in feature),
            "ctg": [k for v, k in ranked], "top5": [["%.6f" % min(v, 1), k] for v, k in ranked]}


def learn(req, how):
    name, feature = req.get("name"), parse(req.get("feature"))
    if not name:
        return {"code": 1, "msg": "名称不可为空"}
    with lock:
        if how == "reinforce" and not any(s["name"] == name for s in samples):
            return {"code": 1, "msg": "未学习过该商品：" + name}
        samples.append({"name": name, "feature": feature, "time": time.time(), "how": how})
        save()
    return {"code": 0, "msg": "学习成功"}


def delete(req):
    global samples
    skus, keep = set(req.get("skus") or []), req.get("keep")
    with lock:
        count = len(samples)
        samples = [s for s in samples if s["name"] not in skus]
        if keep is not None and len(samples) > int(keep):
            samples = sorted(samples, key=lambda s: s["time"])[len(samples) - int(keep):]
        count -= len(samples)
        save()
    return {"code": 0, "msg": "删除%d条" % count, "count": count}


METHODS = {
    "recognize": recognize,
    "add": lambda req: learn(req, "add"),
    "reinforce": lambda req: learn(req, "reinforce"),
    "delete": delete,
    "register": lambda req: {"code": -22, "msg": "序列号不存在"},
    "active": lambda req: {"code": -24, "msg": "授权码无效，激活失败"},
}


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        method = METHODS.get(self.path.strip("/"))
        try:
            req = json.loads(self.rfile.read(int(self.headers.get("Content-Length") or 0)) or b"{}")
            answer = method(req) if method else {"code": 404, "msg": "不支持的方法"}
        except (ValueError, KeyError, TypeError) as e:
            answer = {"code": 1, "msg": "请求错误：%s" % e}
        body = json.dumps(answer, ensure_ascii=False).encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, *args):
        pass


server = ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 0), Handler)
print("port", server.server_address[1], flush=True)
server.serve_forever()
