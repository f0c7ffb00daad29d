#!/usr/bin/env python3
"""Stand-in for the point of sale's head office (appSettings ApiUrl, default http://127.0.0.1:18080/).
One HTTP service on 127.0.0.1 keeping its own store, a JSON file (write it before the start to seed it):
  merchants [merchant numbers], facepay {"merchant/mac": {sn, wxbrand, wxmodel, os}}, next_sn,
  members {id_hy: {pwd, je_qm (balance), je_qm_zs (gift balance), jf_qm (points),
                   timecards {id: {timecard_name, id_sp, times_qm}}}},
  jfdx_rate (points for 1 yuan, default 100),
  coupons {couponId: {id_hy, je, je_min, used}}, coupon_rule {je_min, je} (a sale of je_min or more gives a coupon of je),
  vouchers {object_id: {market_price, used}}, paycodes {auth_code: "paid"|"used"} (not read at the start), payments {dh: {..}},
  bills {id: {head, body, sks}} (uploaded), capcash {dh: [..]}, master {table: [rows]} (for download).
Routes (POST, JSON body, answer {"success", "message": [..], "data"}); every payment is a real deduction,
checked (card, password unless flag_notcheck_hypwd is 1, balance, points, times, coupon, voucher) before any change:
  /wxfacepay/regist {id_mch, mac, os, wxbrand, wxmodel} -> the device's serial number (known merchants only)
  /member/Get {id_hy} -> {je: {je_qm, je_qm_zs}, jf: {jf_qm}, timescard: [..]}
  /member/Consume {id_hy, pay_pwd, je_pay} -> {id_hy, xf_je, je_qm, je_qm_zs}   (balance first, then gift balance)
  /member/MoreCardsConsume {data: "[{id_hy, password, je}]"} -> [the same per card]
  /member/Jfdx {id_hy, password, je_dx} -> {jf_qm}
  /member/PayandJfdx {id_hy, pwd_czk, je_dx, data} -> {jf_qm, BatchConsume: [..]}
  /timecard/Consume {id_hy, items: "[{id_timecard, sl}]"} -> [{id, timecard_name, num_total, times_qm_total, ..}]
  /coupon/Get {couponId, id_hy} -> {couponId, je_use}
  /coupon/ConsumeById {couponId "a,b", member, je, dh, ..} redeems the coupons; without couponId it issues
    the member one coupon per sale (dh) by coupon_rule
  /douyin/AuditCoupon {object_id, audit_amount, order_dh} -> {certificate_id, verify_Results: [{verify_id}]}
  /shopsp/AddSPCapCash {dh, json_param} keeps the cost lines
  /pay/MicroPay {auth_code, je_pay, dh, pay_type}: a billing service, so a pay code counts as paid only once
    /billing/markpaid {auth_code} (called by tests alone) marked it; a paid code pays once
  /pos/Upload {td_ls_1, td_ls_2, td_ls_sk} keeps the bills; /pos/Download {tables} -> {table: rows of master}
Other routes answer 404.

  python3 headoffice.py --port 18080 --store headoffice.json [--merchant M100 ...]
Prints "ready" once it listens.
"""
import argparse, json, os, threading
from http.server import ThreadingHTTPServer, BaseHTTPRequestHandler

lock = threading.Lock()
store, store_path = {}, None


class Refusal(Exception):
    pass


def save():
    with open(store_path + ".tmp", "w", encoding="utf-8") as f:
        json.dump(store, f, ensure_ascii=False)
    os.replace(store_path + ".tmp", store_path)


def table(name):
    return store.setdefault(name, {})


def money(v):
    return round(float(v or 0), 2)


def member(id_hy, pwd=None, p=None):
    m = table("members").get(id_hy or "")
    if m is None:
        raise Refusal("会员卡不存在")
    if p is not None and str(p.get("flag_notcheck_hypwd", 0)) != "1" and str(m.get("pwd", "")) != str(pwd or ""):
        raise Refusal("会员密码错误")
    return m


def cards(items, p):
    """[(id_hy, card, je)] of the cards to charge, each checked for password and balance"""
    charged = {}
    for item in items:
        charged[item["id_hy"]] = charged.get(item["id_hy"], 0) + money(item["je"])
        m = member(item["id_hy"], item.get("password"), p)
        if money(m.get("je_qm")) + money(m.get("je_qm_zs")) < charged[item["id_hy"]]:
            raise Refusal("储值卡余额不足")
    return [(id_hy, table("members")[id_hy], je) for id_hy, je in charged.items()]


def take(charges):
    result = []
    for id_hy, m, je in charges:
        own = min(money(m.get("je_qm")), je)
        m["je_qm"], m["je_qm_zs"] = money(money(m.get("je_qm")) - own), money(money(m.get("je_qm_zs")) - (je - own))
        result.append({"id_hy": id_hy, "xf_je": je, "je_qm": m["je_qm"], "je_qm_zs": m["je_qm_zs"]})
    return result


def points(p, pwd):
    """(card, points) for the cash value je_dx, checked"""
    m = member(p.get("id_hy"), pwd, p)
    jf = round(money(p.get("je_dx")) * store.get("jfdx_rate", 100))
    if m.get("jf_qm", 0) < jf:
        raise Refusal("积分不足")
    return m, jf


def wxfacepay_regist(p):
    mch, mac = (p.get("id_mch") or "").strip(), (p.get("mac") or "").strip()
    if not mch or not mac:
        raise Refusal("商户号与MAC不可为空")
    if mch not in store.setdefault("merchants", []):
        raise Refusal("商户号不存在：" + mch)
    device = table("facepay").get(mch + "/" + mac)
    if device is None:
        store["next_sn"] = store.get("next_sn", 0) + 1
        device = table("facepay")[mch + "/" + mac] = {"sn": "%s%s%06d" % (p.get("wxbrand", ""), p.get("wxmodel", ""), store["next_sn"])}
    device.update({k: p.get(k, "") for k in ("wxbrand", "wxmodel", "os")})
    return device["sn"]


def member_get(p):
    m = member(p.get("id_hy"))
    return {"je": {"je_qm": m.get("je_qm", 0), "je_qm_zs": m.get("je_qm_zs", 0)}, "jf": {"jf_qm": m.get("jf_qm", 0)},
            "timescard": [dict(c, id=k) for k, c in m.get("timecards", {}).items()]}


def member_consume(p):
    return take(cards([{"id_hy": p.get("id_hy"), "password": p.get("pay_pwd"), "je": p.get("je_pay")}], p))[0]


def more_cards_consume(p):
    return take(cards(json.loads(p.get("data") or "[]"), p))


def jfdx(p):
    m, jf = points(p, p.get("password"))
    m["jf_qm"] -= jf
    return {"jf_qm": m["jf_qm"]}


def pay_and_jfdx(p):
    m, jf = points(p, p.get("pwd_czk"))
    charges = cards(json.loads(p.get("data") or "[]"), p)
    m["jf_qm"] -= jf
    return {"jf_qm": m["jf_qm"], "BatchConsume": take(charges)}


def timecard_consume(p):
    m, used = member(p.get("id_hy")), {}
    for item in json.loads(p.get("items") or "[]"):
        used[item["id_timecard"]] = used.get(item["id_timecard"], 0) + int(float(item["sl"]))
        card = m.get("timecards", {}).get(item["id_timecard"])
        if card is None or card["times_qm"] < used[item["id_timecard"]]:
            raise Refusal("次卡剩余次数不足")
    result = []
    for k, n in used.items():
        card = m["timecards"][k]
        card["times_qm"] -= n
        result.append({"id": k, "timecard_name": card.get("timecard_name"), "num": n, "num_total": n, "times_qm": card["times_qm"], "times_qm_total": card["times_qm"]})
    return result


def coupon(couponId, id_hy):
    c = table("coupons").get(couponId)
    if c is None:
        raise Refusal("优惠券不存在：" + couponId)
    if c.get("used"):
        raise Refusal("优惠券已使用：" + couponId)
    if c.get("id_hy") and c["id_hy"] != id_hy:
        raise Refusal("不是此会员的优惠券：" + couponId)
    return c


def coupon_get(p):
    return {"couponId": p.get("couponId"), "je_use": coupon(p.get("couponId") or "", p.get("id_hy"))["je"]}


def coupon_consume(p):
    dh, ids = p.get("dh"), [i for i in (p.get("couponId") or "").split(",") if i]
    if ids:
        used = [coupon(i, p.get("member")) for i in set(ids)]
        if any(money(p.get("je")) < money(c.get("je_min")) for c in used):
            raise Refusal("未满足优惠券的使用条件")
        for c in used:
            c["used"] = dh
        return ids
    if not p.get("member"):
        raise Refusal("没有会员")
    issued = [k for k, c in table("coupons").items() if c.get("issued_dh") == dh]
    rule = store.get("coupon_rule")
    if not issued and rule and money(p.get("je_pay")) >= money(rule["je_min"]):
        store["next_coupon"] = store.get("next_coupon", 0) + 1
        issued = ["Q%06d" % store["next_coupon"]]
        table("coupons")[issued[0]] = {"id_hy": p["member"], "je": rule["je"], "je_min": 0, "used": False, "issued_dh": dh}
    return issued


def douyin_audit(p):
    v = table("vouchers").get(p.get("object_id") or "")
    if v is None:
        raise Refusal("券码无效")
    if v.get("used"):
        raise Refusal("券已核销")
    if money(p.get("audit_amount")) != money(v["market_price"]):
        raise Refusal("券面额不符")
    store["next_verify"] = store.get("next_verify", 0) + 1
    v["used"], v["verify_id"] = p.get("order_dh"), "V%06d" % store["next_verify"]
    return {"certificate_id": p["object_id"], "verify_Results": [{"verify_id": v["verify_id"]}]}


def add_sp_cap_cash(p):
    table("capcash")[p.get("dh")] = json.loads(p.get("json_param") or "[]")


def micropay(p):
    code = p.get("auth_code") or ""
    state = table("paycodes").get(code)
    if state != "paid":
        raise Refusal("付款码已使用" if state == "used" else "用户未支付")
    table("paycodes")[code] = "used"
    table("payments")[p.get("dh")] = {k: p.get(k) for k in ("auth_code", "je_pay", "pay_type", "id_bill")}
    return {"out_trade_no": p.get("dh")}


def markpaid(p):
    table("paycodes")[p["auth_code"]] = "paid"


def upload(p):
    for h in p.get("td_ls_1") or []:
        table("bills")[h["id"]] = {"head": h, "body": [b for b in p.get("td_ls_2") or [] if b["id_bill"] == h["id"]],
                                   "sks": [s for s in p.get("td_ls_sk") or [] if s["id_bill"] == h["id"]]}
    return len(p.get("td_ls_1") or [])


def download(p):
    return {t: rows for t, rows in table("master").items() if t in (p.get("tables") or [])}


ROUTES = {"/wxfacepay/regist": wxfacepay_regist, "/member/Get": member_get, "/member/Consume": member_consume,
          "/member/MoreCardsConsume": more_cards_consume, "/member/Jfdx": jfdx, "/member/PayandJfdx": pay_and_jfdx,
          "/timecard/Consume": timecard_consume, "/coupon/Get": coupon_get, "/coupon/ConsumeById": coupon_consume,
          "/douyin/AuditCoupon": douyin_audit, "/shopsp/AddSPCapCash": add_sp_cap_cash, "/pay/MicroPay": micropay,
          "/billing/markpaid": markpaid, "/pos/Upload": upload, "/pos/Download": download}


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        route = ROUTES.get(self.path.split("?")[0].rstrip("/"))
        if route is None:
            self.send_error(404)
            return
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0)).decode("utf-8")
        with lock:
            try:
                params = json.loads(body or "{}")
                if not isinstance(params, dict):
                    raise ValueError
                result = {"success": True, "message": [], "data": route(params)}
                save()
            except Refusal as e:
                result = {"success": False, "message": [str(e)], "data": None}
            except (ValueError, KeyError, TypeError):
                result = {"success": False, "message": ["请求无效"], "data": None}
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
        store.pop("paycodes", None)
    for m in a.merchant:
        if m not in store.setdefault("merchants", []):
            store["merchants"].append(m)
    save()
    server = ThreadingHTTPServer(("127.0.0.1", a.port), Handler)
    print("ready", flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
