#!/usr/bin/env python3
"""Stand-in for the point of sale's head office (appSettings ApiUrl, default http://127.0.0.1:18080/).
One HTTP service on 127.0.0.1 keeping its own store, a JSON file:
  merchants [merchant numbers the head office knows],
  facepay {"merchant/mac": {sn, wxbrand, wxmodel, os}} (registered face-pay devices), next_sn.
Routes (POST, JSON body, answer {"success", "message": [..], "data"}):
  /wxfacepay/regist  {id_mch, mac, os, wxbrand, wxmodel} -> data: the device's serial number.
    A known merchant gets a serial number for the device (mac); the same device keeps its number.
Other routes answer 404.

  python3 headoffice.py --port 18080 --store headoffice.json [--merchant M100 ...]
Prints "ready" once it listens.
"""
import argparse, json, os, threading
from http.server import ThreadingHTTPServer, BaseHTTPRequestHandler

lock = threading.Lock()
store, store_path = {}, None


def save():
    with open(store_path + ".tmp", "w", encoding="utf-8") as f:
        json.dump(store, f, ensure_ascii=False)
    os.replace(store_path + ".tmp", store_path)


def answer(success, data=None, message=""):
    return {"success": success, "message": [message] if message else [], "data": data}


def wxfacepay_regist(p):
    mch, mac = (p.get("id_mch") or "").strip(), (p.get("mac") or "").strip()
    if not mch or not mac:
        return answer(False, message="商户号与MAC不可为空")
    if mch not in store.setdefault("merchants", []):
        return answer(False, message="商户号不存在：" + mch)
    devices = store.setdefault("facepay", {})
    device = devices.get(mch + "/" + mac)
    if device is None:
        store["next_sn"] = store.get("next_sn", 0) + 1
        device = devices[mch + "/" + mac] = {"sn": "%s%s%06d" % (p.get("wxbrand", ""), p.get("wxmodel", ""), store["next_sn"])}
    device.update({k: p.get(k, "") for k in ("wxbrand", "wxmodel", "os")})
    save()
    return answer(True, device["sn"])


ROUTES = {"/wxfacepay/regist": wxfacepay_regist}


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        route = ROUTES.get(self.path.split("?")[0].rstrip("/"))
        if route is None:
            self.send_error(404)
            return
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0)).decode("utf-8")
        try:
            params = json.loads(body or "{}")
        except ValueError:
            params = None
        with lock:
            result = route(params) if isinstance(params, dict) else answer(False, message="请求不是JSON")
        data = json.dumps(result, ensure_ascii=False).encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def log_message(self, *args):
        pass


def main():
    global store, store_path
    ap = argparse.ArgumentParser()
    ap.add_argument("--port", type=int, default=18080)
    ap.add_argument("--store", default="headoffice.json")
    ap.add_argument("--merchant", action="append", default=[])
    a = ap.parse_args()
    store_path = a.store
    if os.path.exists(store_path):
        with open(store_path, encoding="utf-8") as f:
            store = json.load(f)
    for m in a.merchant:
        if m not in store.setdefault("merchants", []):
            store["merchants"].append(m)
    save()
    server = ThreadingHTTPServer(("127.0.0.1", a.port), Handler)
    print("ready", flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
