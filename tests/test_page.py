# The page through ./run (nginx, fastcgi-mono-server4, the stand-in), on rows dated from today.
import datetime, html, math, os, re, signal, subprocess, tempfile, time, unittest, urllib.parse, urllib.request

URL = 'http://127.0.0.1:8080/Default.aspx?mg_id='
TODAY = datetime.date.today()
JAN1 = TODAY.replace(month=1, day=1)
LAST = JAN1 - datetime.timedelta(days=1)


def day(n):
    return max(JAN1, TODAY - datetime.timedelta(days=n))


# (BillNO, PersonID, OvertimeDate): 11 rows of this year (a page and one), two of last year
ROWS = [('A%d' % i, 'E01', day(i * 40)) for i in range(7)] + [('B%d' % i, 'E02', day(i * 90)) for i in range(2)]
ROWS += [('A9', 'E01', JAN1), ('B9', 'E02', JAN1), ('A0L', 'E01', LAST), ('B0L', 'E02', LAST)]


def expected(person=None, date=None):
    return {b for b, p, d in ROWS if person in (None, p) and (d == date if date else d >= JAN1)}


def fetch(mg_id, form=None):
    data = urllib.parse.urlencode(form).encode() if form else None
    return urllib.request.urlopen(URL + mg_id, data, timeout=60).read().decode()


def postback(mg_id, page, **fields):
    hidden = re.findall(r'<input type="hidden" name="([^"]*)" id="[^"]*" value="([^"]*)"', page)
    form = {n: html.unescape(v) for n, v in hidden}
    form['set_ClockDate'] = html.unescape(re.search(r'(?: value="([^"]*)")? name="set_ClockDate"', page)[1] or '')
    return fetch(mg_id, dict(form, **fields))


def grid(page):
    return [cells for cells in (re.findall(r'<td>(.*?)</td>', tr) for tr in re.findall(r'<tr>(.*?)</tr>', page, re.S)) if len(cells) == 10]


def pages(page):
    return sorted({int(n) for n in re.findall(r'Page\$(\d+)', page)})


def listing(mg_id, date=None):
    # all rows over all pages (date: typed in the box and sent)
    page = fetch(mg_id)
    if date is not None:
        page = postback(mg_id, page, set_ClockDate=date, Button1='查詢')
    rows = grid(page)
    for n in pages(page):
        rows += grid(postback(mg_id, page, __EVENTTARGET='GridView1', __EVENTARGUMENT='Page$%d' % n))
    return rows


def bills(rows):
    return {r[2] for r in rows}


def setUpModule():
    global server
    rows = tempfile.NamedTemporaryFile('w', suffix='.sql', delete=False)
    for bill, person, date in ROWS:
        rows.write("INSERT INTO HumOverTime VALUES ('Y', '%s', 1, '%s', %s, '18:00', '20:00', 2, 0);\n" % (bill, person, date.strftime('%Y%m%d')))
    rows.close()
    server = subprocess.Popen([os.path.join(os.path.dirname(__file__), '..', 'run'), rows.name], start_new_session=True)
    for _ in range(300):
        try:
            return fetch('Admin')
        except OSError:
            time.sleep(1)


def tearDownModule():
    os.killpg(server.pid, signal.SIGTERM)


class PageTest(unittest.TestCase):
    def test_list_every_person_this_year_newest_first(self):
        rows = listing('Admin')
        self.assertEqual(bills(rows), expected())  # A9 of Jan 1st in, A0L of Dec 31st out
        dates = [int(r[5]) for r in rows]
        self.assertEqual(dates, sorted(dates, reverse=True))
        self.assertEqual([r[0] for r in rows], [str(n) for n in range(1, len(rows) + 1)])

    def test_count_gives_the_pages(self):
        page = fetch('Admin')
        self.assertEqual(pages(page), list(range(2, math.ceil(len(expected()) / 10) + 1)))
        second = grid(postback('Admin', page, __EVENTTARGET='GridView1', __EVENTARGUMENT='Page$2'))
        self.assertEqual([r[0] for r in second], [str(n) for n in range(11, len(expected()) + 1)])
        self.assertEqual(bills(grid(page)) | bills(second), expected())

    def test_person_sees_own_rows_admin_and_oper_all(self):
        self.assertEqual(bills(listing('E02')), expected('E02'))
        self.assertEqual(bills(listing('Oper')), expected())

    def test_typed_date_lists_that_date_and_empty_box_the_default(self):
        self.assertEqual(bills(listing('Admin', LAST.strftime('%Y%m%d'))), expected(date=LAST))
        self.assertEqual(bills(listing('E02', LAST.strftime('%Y%m%d'))), expected('E02', LAST))
        self.assertEqual(bills(listing('E01', '')), expected('E01'))
