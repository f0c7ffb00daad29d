#!/usr/bin/env python3
"""Stand-in for the servers the scale tool (004_JalriMexCcTool) talks to and that can't be had
here: the e-label and licence cloud (ini [PRODUCT] URL), the business cloud ([REMEMBER] BUSIN_URL),
the e-label vendor's cloud ([ESLSETTING] DOMAIN = <this>/vendor/esl), the update server
([UPDATE] URL = <this>/esb.axd/upgrade; its files answer a Range "bytes=N-" with the rest) and
the goods feed of another PC (port 8686).
One HTTP service on 127.0.0.1 keeping its own store, a JSON file:
  users {name: password}, apps {appid: {secret, user}}, shops {appid: {bm: shop}},
  goods {appid: {id_shop: {barcode: item}}}, vendor {storeCode: {sku: item}},
  scales {"id_masteruser/id_shop": [scale]}, updates {soft: {version, file}},
  sptj {"id_masteruser/id_shop": [special-price bill {dh, rq, name_create, items [{id, dj_ls, dj_hy}]}]},
  changed {"id_masteruser/id_shop": [goods changed by the cloud {id, rq_edit, ...}, oldest first]},
  feed [goods served on :8686], ticket (the business cloud's sign key), mqtt_host.
Requests are signed as the tool's SignUtil does; a wrong sign is refused. The licence check
(MQTTService/CheckService) always refuses.

  python3 cloud.py --port 8700 --store cloud.json [--user NAME:PASSWORD] [--feed-host 127.0.0.1]
Prints "ready" once it listens.
"""
import argparse, hashlib, json, os, re, secrets, threading
from http.server import ThreadingHTTPServer, BaseHTTPRequestHandler
from urllib.parse import parse_qsl, urlsplit

SYS_KEY = "YOUR_SYS_KEY"    # key provisioning is signed with it (BaseBLL.GetKey)
SIGN_KEY = "YOUR_SIGN_KEY"  # the scale list is signed with it (Global.SignKey)
lock = threading.Lock()
store, store_path = {}, None


def md5(text):
    return hashlib.md5(text.encode("utf-8")).hexdigest().upper()


def sign(params, key):
    pairs = ["%s=%s" % (k, v) for k, v in sorted(params.items()) if k != "sign" and k and v]
    return md5("&".join(pairs) + "&key=" + key)


def save():
    with open(store_path + ".tmp", "w", encoding="utf-8") as f:
        json.dump(store, f, ensure_ascii=False)
    os.replace(store_path + ".tmp", store_path)


def done(data=None, message=""):
    return {"State": 1, "Message": message, "Data": data}


def fail(message):
    return {"State": 0, "Message": message}


def app_of(p):
    """The app that signed the request with its secret, or None."""
    app = store.setdefault("apps", {}).get(p.get("appid", ""))
    return app if app and p.get("sign") == sign(p, app["secret"]) else None


def get_app_setting(p):
    if p.get("sign") != sign(p, SYS_KEY):
        return fail("签名错误")
    user = p.get("username", "")
    pwd = store.setdefault("users", {}).get(user)
    if pwd is None or md5(pwd) != p.get("pwd"):
        return fail("用户名或密码错误")
    apps = store.setdefault("apps", {})
    appid = next((k for k, v in apps.items() if v["user"] == user), None)
    if appid is None:
        appid = secrets.token_hex(8)
        apps[appid] = {"secret": secrets.token_hex(16), "user": user}
    return done({"AppID": appid, "AppSecret": apps[appid]["secret"]})


def sync_shop(p):
    if not app_of(p):
        return fail("签名错误")
    shops = store.setdefault("shops", {}).setdefault(p["appid"], {})
    bm = ""
    for shop in json.loads(p.get("data") or "[]"):
        bm = shop.get("bm") or "%d" % (1000 + len(shops))  # a shop without a code gets one
        shops[bm] = dict(shop, bm=bm)
    return done({"bm_master": bm})


def sync_shop_sp(p):
    if not app_of(p):
        return fail("签名错误")
    shops = store.get("shops", {}).get(p["appid"], {})
    items = json.loads(p.get("data") or "[]")
    if any(i.get("id_shop") not in shops for i in items):
        return fail("门店不存在")
    goods = store.setdefault("goods", {}).setdefault(p["appid"], {})
    for i in items:
        goods.setdefault(i["id_shop"], {})[i["barcode"]] = i
    return done(len(items))


def mqtt_register(p):
    app = app_of(p)
    if not app:
        return fail("签名错误")
    token = json.loads(p.get("data") or "{}").get("msgtoken", "")
    return done({"mqtthost": store.get("mqtt_host", "127.0.0.1"), "client_id": token,
                 "username": p["appid"], "password": md5(app["secret"] + token),
                 "topic": "esl/%s/%s" % (p["appid"], p.get("id_shop", ""))})


def scale_key(p):
    return "%s/%s" % (p.get("id_masteruser", ""), p.get("id_shop", ""))


def scale_list(p):
    if p.get("sign") != sign(p, SIGN_KEY):
        return fail("签名错误")
    rows = store.setdefault("scales", {}).get(scale_key(p), [])
    page, size = int(p.get("page") or 0), int(p.get("pageSize") or 20)
    rows = [dict(r, rownumber=n + 1) for n, r in enumerate(rows)][page * size:(page + 1) * size]
    return done({"TotalCount": len(rows), "Data": rows})


def scale_add_or_edit(p):
    if p.get("sign") != sign(p, SIGN_KEY):
        return fail("签名错误")
    rows = store.setdefault("scales", {}).setdefault(scale_key(p), [])
    for scale in json.loads(p.get("json_param") or "[]"):
        for k in ("flag_state", "flag_delete", "rownumber"):  # kept by the cloud: a new scale is on
            scale.pop(k, None)
        old = next((r for r in rows if r["id"] == scale["id"]), None)
        if old:
            old.update(scale)
        else:
            rows.append(dict({"flag_state": 1, "flag_delete": 0}, **scale))
    return done(len(rows))


def in_range(rq, p, b, e):
    """rq within the request's dates b..e (text; an end without a time takes the whole day)"""
    return p.get(b, "") <= rq and rq[:len(p.get(e, ""))] <= p.get(e, "")


def sptj_list(p):
    if p.get("sign") != sign(p, store.get("ticket", "")):
        return fail("签名错误")
    rows = [{k: v for k, v in b.items() if k != "items"} for b in store.get("sptj", {}).get(scale_key(p), [])
            if in_range(b["rq"], p, "start_rq", "end_rq")]
    page, size = int(p.get("page") or 0), int(p.get("pageSize") or 20)
    return done({"TotalCount": len(rows), "Data": rows[page * size:(page + 1) * size]})


def sptj_items(p):
    if p.get("sign") != sign(p, store.get("ticket", "")):
        return fail("签名错误")
    bill = next((b for b in store.get("sptj", {}).get(scale_key(p), []) if b["dh"] == p.get("dh")), None)
    return done(bill["items"]) if bill else fail("单据不存在")


def changed_goods(p):
    """The goods changed in the date range, 50 at a time after the change number nlast."""
    if p.get("sign") != sign(p, store.get("ticket", "")):
        return fail("签名错误")
    rows = [dict(g, nlast=n + 1) for n, g in enumerate(store.get("changed", {}).get(scale_key(p), []))]
    return done([g for g in rows if g["nlast"] > int(p.get("nlast") or 0) and in_range(g["rq_edit"], p, "rq_b", "rq_e")][:50])


def is_platform(p):
    if p.get("sign") != sign(p, store.get("ticket", "")):
        return {"Success": False, "Message": ["签名错误"]}
    return {"Success": True, "Message": [], "Data": True}


def upgrade(p, base):
    if p.get("sign") != sign(p, store.get("ticket", "")):
        return fail("签名错误")
    found = []
    for soft, _ in re.findall(r"bm_soft:\\?'([^'\\]*)\\?',version:\\?'([^'\\]*)", p.get("obj", "")):
        up = store.get("updates", {}).get(soft)
        if up:
            found.append({"version": up["version"], "url": "%s/update/%s" % (base, soft)})
    return done(message=json.dumps(found))


ROUTES = {"/thirdservice/getappsetting": get_app_setting, "/thirdservice/syncshop": sync_shop,
          "/thirdservice/syncshopsp": sync_shop_sp, "/mqttservice/register": mqtt_register,
          "/scalemanagerservice/list": scale_list, "/scalemanagerservice/addoredit": scale_add_or_edit,
          "/manager/isplatform": is_platform, "/businessservice/getsptjlist": sptj_list,
          "/businessservice/getshopsptjlist": sptj_items, "/labelservice/getshopsplistbyrq": changed_goods}


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"  # keep the connection open as the cloud does; every reply sends Content-Length

    def reply(self, code, body=b"", ctype="application/json; charset=utf-8", head=False, headers=()):
        self.send_response(code)
        for name, value in headers:
            self.send_header(name, value)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        if not head:
            self.wfile.write(body)

    def json(self, obj):
        self.reply(200, json.dumps(obj, ensure_ascii=False).encode("utf-8"))

    def do_POST(self):
        path = urlsplit(self.path).path.lower().rstrip("/")
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0)).decode("utf-8")
        with lock:
            if path == "/mqttservice/checkservice":
                return self.reply(403)  # licence check: always refused
            if path.startswith("/vendor/esl"):
                return self.json(self.vendor(json.loads(body or "{}")))
            params = dict(parse_qsl(body, keep_blank_values=True))
            if path == "/esb.axd/upgrade":
                return self.json(upgrade(params, "http://%s:%d" % self.server.server_address[:2]))
            if path not in ROUTES:
                return self.reply(404)
            self.json(ROUTES[path](params))
            save()

    def vendor(self, batch):
        """The e-label vendor's item import: resultCode 1001 is success."""
        items = batch.get("items") or []
        if not batch.get("storeCode") or not items:
            return {"resultCode": 1002, "message": "storeCode or items missing"}
        shelf = store.setdefault("vendor", {}).setdefault(batch["storeCode"], {})
        for item in items:
            shelf[item["sku"]] = item
        save()
        return {"resultCode": 1001, "message": "ok %d" % len(items)}

    def do_GET(self, head=False):
        url = urlsplit(self.path)
        if self.server.server_address[1] == 8686:  # another PC's goods: ?id=2
            if dict(parse_qsl(url.query)).get("id") != "2":
                return self.reply(404, head=head)
            return self.reply(200, json.dumps(store.get("feed", []), ensure_ascii=False).encode("utf-8"), head=head)
        up = store.get("updates", {}).get(url.path[len("/update/"):]) if url.path.startswith("/update/") else None
        if not up:
            return self.reply(404, head=head)
        with open(up["file"], "rb") as f:
            data = f.read()
        start = re.fullmatch(r"bytes=(\d+)-", self.headers.get("Range") or "")
        if start:  # a resumed download asks for the rest of the file
            start = int(start.group(1))
            if start >= len(data):
                return self.reply(416, head=head, headers=[("Content-Range", "bytes */%d" % len(data))])
            return self.reply(206, data[start:], "application/octet-stream", head,
                              [("Content-Range", "bytes %d-%d/%d" % (start, len(data) - 1, len(data)))])
        self.reply(200, data, "application/octet-stream", head)

    def do_HEAD(self):
        self.do_GET(True)

    def log_message(self, *args):
        pass


def main():
    global store, store_path
    ap = argparse.ArgumentParser()
    ap.add_argument("--port", type=int, default=8700)
    ap.add_argument("--store", default="cloud.json")
    ap.add_argument("--user", action="append", default=[], help="NAME:PASSWORD of a cloud user")
    ap.add_argument("--feed-host", help="also serve the goods feed on this address, port 8686")
    a = ap.parse_args()
    store_path = a.store
    if os.path.exists(store_path):
        with open(store_path, encoding="utf-8") as f:
            store = json.load(f)
    for u in a.user:
        name, _, pwd = u.partition(":")
        store.setdefault("users", {})[name] = pwd
    save()
    servers = [ThreadingHTTPServer(("127.0.0.1", a.port), Handler)]
    if a.feed_host:
        servers.append(ThreadingHTTPServer((a.feed_host, 8686), Handler))
    for s in servers[1:]:
        threading.Thread(target=s.serve_forever, daemon=True).start()
    print("ready", flush=True)
    servers[0].serve_forever()


if __name__ == "__main__":
    main()
