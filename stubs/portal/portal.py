"""Stand-in for the stock portal's servers (boards, quotes, news, rankings), for running and testing
the program where the portal can't be reached. Every page is built from stocks.json and the request,
in the markup that GetYahoo.cs scrapes. The program reaches it as an HTTP proxy (http_proxy), so each
request line holds the absolute URL. Usage: portal.py PORT (listens on 127.0.0.1)."""
import json
import os
import sys
from datetime import datetime, timedelta
from html import escape
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

with open(os.path.join(os.path.dirname(os.path.abspath(__file__)), "stocks.json"), encoding="utf-8") as f:
    DATA = json.load(f)
STOCKS = {s["code"]: s for s in DATA["stocks"]}
FMT = "%Y/%m/%d %H:%M"
BBS = "http://messages.yahoo.co.jp/bbs?.mm=FN&amp;action="
MARKETS = {"T": "東証", "O": "大証", "Q": "JASDAQ"}


def board(s):
    return "1" + s["code"].zfill(6)


def ids(s):
    return "&amp;board=%s&amp;tid=%s&amp;sid=%s" % (board(s), s["tid"], board(s))


def post(s, n):
    """Post n (1 = oldest) of stock s, generated from its count; every fourth post replies to the one before."""
    code = int(s["code"])
    time = datetime.strptime(s["date"], FMT) - timedelta(hours=s["hours"] * (s["posts"] - n))
    topic = DATA["topics"][(n + code) % len(DATA["topics"])]
    sender = DATA["senders"][(n + code) % len(DATA["senders"])]
    feeling = DATA["feelings"][(n * 7 + code) % len(DATA["feelings"])]
    body = "%s（%s）の話題：%s。<br>%sの%d番目の投稿です。" % (s["name"], s["code"], topic, sender, n)
    return dict(stock=s, n=n, time=time, title="%s %d" % (topic, n), sender=sender, feeling=feeling, body=body,
                reply=n - 1 if n % 4 == 0 else "", replies=int((n + 1) % 4 == 0 and n < s["posts"]))


def posts(s):
    return [post(s, n) for n in range(s["posts"], 0, -1)]


def page(title, body, head=""):
    return "<html><head><title>%s</title>%s</head><body>%s</body></html>" % (title, head, body)


def sender_link(p):
    return '<a href="http://search.messages.yahoo.co.jp/search/?p=%s">%s</a>' % (p["sender"], p["sender"])


def block(p):
    """One post: its s130 cell sits six parents below the tbody that holds its header row, name and feeling."""
    return ('<table class="post"><tbody><tr><td>%d</td><td>%s</td><td>%s [No.%d / %d]</td></tr>'
            '<tr><td colspan="3"><table><tbody><tr><td class="s130">%s</td></tr></tbody></table></td></tr>'
            '<tr><td class="nameId" colspan="2">投稿者: %s</td><td align="left">投稿時の気持ち: %s</td></tr>'
            "</tbody></table>") % (p["n"], escape(p["title"]), p["time"].strftime(FMT), p["n"],
                                   p["stock"]["posts"], p["body"], sender_link(p), p["feeling"])


def stock_title(s):
    return "%s【%s】" % (s["name"], s["code"])


def board_error():
    return page("Yahoo!掲示板 - エラー", "<p>指定された掲示板はありません。</p>")


def mobile(q):
    s = STOCKS.get(q.get("code", ""))
    if not s:
        return page("エラー - Y!ファイナンス", "<p>該当する銘柄はありません。</p>")
    latest = "".join("<li>%s</li>" % escape(p["title"]) for p in posts(s)[:5])
    return page(stock_title(s) + "：掲示板 - Y!ファイナンス", '<h1>%s</h1><p><a href="http://m.finance.yahoo.co.jp/stock?code=%s.%s">株価</a></p><ul>%s</ul>'
                % (stock_title(s), s["code"], s["ex"], latest))


def board_list(s, q):
    """40 rows from number mid down, newest first, in the fourth table whose text has 投稿時間."""
    top = min(int(q.get("mid", s["posts"])), s["posts"])
    link = '<a href="%sl%s&amp;mid=%d">%s</a> '
    nav = (link % (BBS, ids(s), top - 40, "前の40件") if top > 40 else "") + \
          (link % (BBS, ids(s), min(top + 40, s["posts"]), "次の40件") if top < s["posts"] else "")
    rows = "".join('<tr><td>%d</td><td><a href="%sm%s&amp;mid=%d">%s</a></td><td>%s</td><td>%d</td><td>%s</td>'
                   "<td>%s</td><td>%d</td><td>%d</td><td>%s</td></tr>"
                   % (p["n"], BBS, ids(s), p["n"], escape(p["title"]), p["reply"], p["replies"], sender_link(p),
                      p["feeling"], p["n"] * 7 % 10, p["n"] * 3 % 5, p["time"].strftime(FMT))
                   for p in posts(s) if top - 40 < p["n"] <= top)
    header = "<tr><th>No.</th><th>タイトル</th><th>返信先</th><th>返信数</th><th>投稿者</th><th>投稿時の気持ち</th><th>参考になる</th><th>参考にならない</th><th>投稿時間</th></tr>"
    info = ('<div class="kabu_meigara"><a href="http://stocks.finance.yahoo.co.jp/stocks/detail/?code=%s.%s">%s</a>【%s】</div>'
            '<div class="kabu_date">%s</div><div class="kabu_number_price">%s</div><div class="kabu_number_change">%s</div>'
            '<img src="http://rchart.yahoo.co.jp/t?s=%s.%s&amp;t=1d">'
            '<p><a href="http://post.messages.yahoo.co.jp/bbs?action=post%s">投稿する</a></p>'
            % (s["code"], s["ex"], s["name"], s["code"], s["date"], s["price"], s["change"], s["code"], s["ex"], ids(s)))
    head = '<link rel=alternate type="application/rss+xml" title="RSS" href="http://messages.yahoo.co.jp/bbs?action=rss%s">' % ids(s)
    table = "<table><tr><td>%s</td></tr></table>"
    return page(stock_title(s) + " - Yahoo!掲示板", info + table % (table % (table % (
        "<p>%s</p><table>%s%s</table>" % (nav, header, rows)))), head)


def post_list(title, found):
    return page(title, "".join(block(p) for p in found) or "<p>投稿はありません。</p>")


def bbs(q, post_host):
    s = next((s for s in DATA["stocks"] if board(s) == q.get("board")), None)
    action = q.get("action", "")
    if not s:
        return board_error()
    if action in ("topics", "l"):
        return board_list(s, q)
    mid = int(q.get("mid", 0))
    if not 1 <= mid <= s["posts"]:
        return board_error()
    if action == "5":
        nav = '<a href="%s5%s&amp;mid=%d">前の5件</a>' % (BBS, ids(s), mid - 5) if mid > 5 else ""
        return page(stock_title(s) + " - Yahoo!掲示板", "".join(block(post(s, n)) for n in range(mid, max(mid - 5, 0), -1)) + nav)
    if action == "m" and not post_host:
        p = post(s, mid)
        return page("%s - %s - Yahoo!掲示板" % (escape(p["title"]), stock_title(s)), block(p))
    if action in ("m", "r"):
        # m: the thread around the post; r: the post and its replies
        thread = [n for n in (mid - 1 if mid % 4 == 0 and action == "m" else 0, mid) if n] + \
                 ([mid + 1] if (mid + 1) % 4 == 0 and mid < s["posts"] else [])
        return post_list("%s No.%d - Yahoo!掲示板" % ("スレッド" if action == "m" else "返信一覧", mid), [post(s, n) for n in thread])
    return board_error()


def by_sender(title, sender):
    found = sorted((p for s in DATA["stocks"] for p in posts(s) if p["sender"] == sender), key=lambda p: p["time"], reverse=True)
    return post_list(title, found)


def ranking(period):
    days = {"daily": 1, "weekly": 7, "monthly": 30}[period]
    since = max(datetime.strptime(s["date"], FMT) for s in DATA["stocks"]) - timedelta(days=days)
    counts = sorted(((sum(p["time"] > since for p in posts(s)), s) for s in DATA["stocks"]), key=lambda c: -c[0])
    rows = "".join('<tr><td>%d</td><td><a href="%stopics%s">%s</a></td><td>%d</td></tr>' % (i + 1, BBS, ids(s), stock_title(s), c)
                   for i, (c, s) in enumerate(counts))
    return page("投稿数ランキング（%d日間） - Yahoo!掲示板" % days, "<table><tr><td>順位</td><td>銘柄</td><td>投稿数</td></tr>%s</table>" % rows)


def quote(kind, q):
    s = STOCKS.get(q.get("code", "").split(".")[0])
    if not s:
        return page("エラー - Yahoo!ファイナンス", "<p>該当する銘柄はありません。</p>")
    body = {"chart": '<p>%s 終値 %s（%s）</p><img src="http://rchart.yahoo.co.jp/z?s=%s.%s&amp;t=6m">' % (s["date"], s["price"], s["change"], s["code"], s["ex"]),
            "news": "<ul><li>%s %s、終値%s円（前日比%s）</li></ul>" % (s["date"], s["name"], s["price"], s["change"]),
            "profile": "<table><tr><td>銘柄名</td><td>%s</td></tr><tr><td>コード</td><td>%s</td></tr><tr><td>市場</td><td>%s</td></tr><tr><td>株価</td><td>%s（%s）</td></tr></table>"
                       % (s["name"], s["code"], MARKETS[s["ex"]], s["price"], s["date"])}[kind]
    return page("%s %s - Yahoo!ファイナンス" % (stock_title(s), {"chart": "チャート", "news": "ニュース", "profile": "企業情報"}[kind]), body)


def column_search(q):
    word = q.get("q", "")
    found = [s for s in DATA["stocks"] if word and (word in s["code"] or word in s["name"])]
    items = "".join("<li>%s %s：終値%s円（前日比%s）</li>" % (s["date"], stock_title(s), s["price"], s["change"]) for s in found)
    return page("「%s」の検索結果 - Yahoo!ファイナンス" % escape(word), "<ul>%s</ul>" % items if items else "<p>該当する記事はありません。</p>")


def answer(url):
    parts = urlsplit(url)
    q = {k: v[0] for k, v in parse_qs(parts.query).items()}
    host, path = parts.hostname or "", parts.path
    if host == "m.finance.yahoo.co.jp" and path == "/stock/bbs":
        return mobile(q)
    if host in ("messages.yahoo.co.jp", "post.messages.yahoo.co.jp") and path == "/bbs":
        return bbs(q, host.startswith("post."))
    if host == "messages.yahoo.co.jp" and path.startswith("/ranking/stocks/postranking_"):
        return ranking(path[len("/ranking/stocks/postranking_"):-len(".html")])
    if host == "messages.yahoo.co.jp" and path == "/my.html":
        return by_sender("自分の投稿 - Yahoo!掲示板", DATA["signed_in"])
    if host == "search.messages.yahoo.co.jp" and path == "/search/":
        return by_sender("「%s」の投稿 - Yahoo!掲示板" % escape(q.get("p", "")), q.get("p", ""))
    if host == "stocks.finance.yahoo.co.jp" and path.startswith("/stocks/") and path.split("/")[2] in ("chart", "news", "profile"):
        return quote(path.split("/")[2], q)
    if host == "news.finance.yahoo.co.jp" and path == "/search/":
        return column_search(q)
    return None


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        try:
            html = answer(self.path)
        except (KeyError, ValueError):
            html = None
        status = 200 if html else 404
        data = (html or page("404 Not Found", "<p>%s</p>" % escape(self.path))).encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", "text/html; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


if __name__ == "__main__":
    ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
