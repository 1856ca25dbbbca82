#!/usr/bin/env python3
"""Stand-in for the three outside services MobileHelper calls, on 127.0.0.1 (no real SMS is sent):
the SMS gateway's timed send (sdkproxy/sendtimesms.action, XML answer) and the two phone-number
look-ups (cc/json/mobile_tel_segment.htm, a GBK script answer; callback?cmd=1059, a JSONP answer).
Each answer is computed from the request; the carrier comes from the number's prefix.
Usage: python3 server.py [port]   (default 18480; point the appSettings SmsYmUrl, QueryApiTbUrl
and QueryApiBfbUrl at it)."""
import json
import re
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

CARRIERS = {
    "中国移动": "134 135 136 137 138 139 147 150 151 152 157 158 159 172 178 182 183 184 187 188 195 197 198",
    "中国联通": "130 131 132 145 155 156 166 167 171 175 176 185 186 196",
    "中国电信": "133 149 153 173 174 177 180 181 189 190 191 193 199",
}
MOBILE = re.compile(r"^1[3-9]\d{9}$")


def carrier(number):
    for name, prefixes in CARRIERS.items():
        if MOBILE.match(number) and number[:3] in prefixes.split():
            return name
    return ""


def send_sms(query):
    """Records an accepted message on standard output. Error codes: 0 accepted; -1 a field missing; -2 a phone that is not an 11-digit mobile; -3 a bad sendtime."""
    fields = {k: query.get(k, [""])[0] for k in ("cdkey", "password", "phone", "message", "sendtime", "addserial")}
    if not all(fields[k] for k in ("cdkey", "password", "phone", "message")):
        error = -1
    elif not all(MOBILE.match(p) for p in fields["phone"].split(",")):
        error = -2
    elif fields["sendtime"] and not re.match(r"^\d{14}$", fields["sendtime"]):
        error = -3
    else:
        error = 0
        print("sms to %s at %s: %s" % (fields["phone"], fields["sendtime"] or "now", fields["message"]), flush=True)
    return ('<?xml version="1.0" encoding="UTF-8"?><response><error>%d</error><message></message></response>' % error).encode("utf-8"), "text/xml; charset=UTF-8"


def segment(query):
    tel = query.get("tel", [""])[0]
    name = carrier(tel)
    text = ("__GetZoneResult_ = {\n    mts:'%s',\n    province:'',\n    catName:'%s',\n    telString:'%s',\n\tareaVid:'',\n\tispVid:'',\n\tcarrier:'%s'\n}\n"
            % (tel[:7] if name else "", name, tel, name))
    return text.encode("gbk"), "text/html; charset=GBK"


def callback(query):
    name = carrier(query.get("phone", [""])[0])
    answer = {"meta": {"result": "0" if name else "-1", "result_info": "" if name else "号码有误", "jump_url": ""},
              "data": {"operator": name[2:], "area": "", "area_operator": name[2:]} if name else {}}
    text = "/*fgg_again*/%s(%s)" % (query.get("callback", ["callback"])[0], json.dumps(answer, ensure_ascii=False))
    return text.encode("utf-8"), "application/javascript; charset=UTF-8"


ROUTES = {"/sdkproxy/sendtimesms.action": send_sms, "/cc/json/mobile_tel_segment.htm": segment, "/callback": callback}


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlsplit(self.path)
        route = ROUTES.get(url.path)
        body, content_type = route(parse_qs(url.query)) if route else (b"not found", "text/plain")
        self.send_response(200 if route else 404)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, *args):
        pass


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 18480
    print("listening on 127.0.0.1:%d" % port, flush=True)
    ThreadingHTTPServer(("127.0.0.1", port), Handler).serve_forever()
