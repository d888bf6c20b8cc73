#!/usr/bin/env python3
# SQL Server stand-in, not SQL Server: speaks enough TDS 7.4 to System.Data.SqlClient on
# 127.0.0.1:1433 (no TLS, any login) and runs each batch on one in-memory SQLite database,
# loaded at start from the SQL files named on the command line.
import re, socketserver, sqlite3, struct, sys, threading

db = sqlite3.connect(':memory:', check_same_thread=False, isolation_level=None)
lock = threading.Lock()
for name in sys.argv[1:]:
    db.executescript(open(name, encoding='utf-8').read())
COLLATION = b'\x09\x04\xd0\x00\x34'


def varchar(text, size='B'):
    data = text.encode('utf-16le')
    return struct.pack('<' + size, len(data) // 2) + data


def token(kind, data):
    return bytes([kind]) + struct.pack('<H', len(data)) + data


def done(kind, status, count=0):
    return struct.pack('<BHHQ', kind, status, 0xC1, count)


def to_sqlite(stmt):
    # SELECT IDENTITY(...) AS n, ... INTO #t FROM ... ORDER BY o: n numbers the rows in order o
    m = re.match(r'(?is)\s*SELECT\s+IDENTITY\s*\([^)]*\)\s+AS\s+(\w+)\s*,(.*?)\sINTO\s+#(\w+)\s(.*\sORDER\s+BY\s+(.*))', stmt)
    if m:
        stmt = 'CREATE TEMP TABLE %s AS SELECT row_number() OVER (ORDER BY %s) AS %s,%s %s' % (m[3], m[5].rstrip('; \r\n'), m[1], m[2], m[4])
    return re.sub(r'#(\w+)', r'\1', stmt)


def column(values):
    # TYPE_INFO and value encoder, from the values SQLite returned
    kinds = {type(v) for v in values if v is not None}
    if kinds <= {int}:
        n = 4 if all(v is None or -2**31 <= v < 2**31 for v in values) else 8
        return bytes([0x26, n]), lambda v: b'\0' if v is None else bytes([n]) + v.to_bytes(n, 'little', signed=True)
    if kinds <= {int, float}:
        return b'\x6d\x08', lambda v: b'\0' if v is None else b'\x08' + struct.pack('<d', v)
    return b'\xe7\x40\x1f' + COLLATION, lambda v: b'\xff\xff' if v is None else token(0, str(v).encode('utf-16le'))[1:]


def execute(batch, params):
    out, stmt = b'', ''
    with lock:
        try:
            for part in batch.split(';'):
                stmt += part + ';'
                if sqlite3.complete_statement(stmt):
                    if stmt.strip('; \r\n\t'):
                        cursor = db.execute(to_sqlite(stmt), params)
                        rows = cursor.fetchall()
                        if cursor.description:
                            columns = [column([row[i] for row in rows]) for i in range(len(cursor.description))]
                            out += b'\x81' + struct.pack('<H', len(columns))
                            for (info, _), d in zip(columns, cursor.description):
                                out += b'\0\0\0\0\x01\0' + info + varchar(d[0])
                            for row in rows:
                                out += b'\xd1' + b''.join(encode(v) for (_, encode), v in zip(columns, row))
                        out += done(0xFF, 0x11, len(rows) if cursor.description else max(cursor.rowcount, 0))
                    stmt = ''
            return out + done(0xFE, 0)
        except Exception as e:
            error = struct.pack('<iBB', 50000, 1, 16) + varchar(str(e), 'H') + varchar('tds.py') + varchar('') + struct.pack('<i', 1)
            return out + token(0xAA, error) + done(0xFE, 2)


def rpc(body):
    # sp_executesql: @stmt, @params, then the named values
    p = struct.unpack_from('<I', body)[0]
    n = struct.unpack_from('<H', body, p)[0]
    p += (4 if n == 0xFFFF else 2 + 2 * n) + 2
    values = []
    while p < len(body):
        n = body[p]
        name = body[p + 3:p + 1 + 2 * n].decode('utf-16le')
        p += 2 * n + 3
        if body[p - 1] == 0xE7:
            size = struct.unpack_from('<H', body, p + 7)[0]
            value = None if size == 0xFFFF else body[p + 9:p + 9 + size].decode('utf-16le')
            p += 9 + (0 if value is None else size)
        elif body[p - 1] == 0x26:
            size = body[p + 1]
            value = int.from_bytes(body[p + 2:p + 2 + size], 'little', signed=True) if size else None
            p += 2 + size
        else:
            raise ValueError('parameter type 0x%02x not supported' % body[p - 1])
        values.append((name, value))
    return execute(values[0][1], dict(values[2:]))


class Connection(socketserver.StreamRequestHandler):
    def handle(self):
        while True:
            body, status = b'', 0
            while not status & 1:
                header = self.rfile.read(8)
                if len(header) < 8:
                    return
                kind, status, length = struct.unpack('>BBH', header[:4])
                body += self.rfile.read(length - 8)
            if kind == 0x12:  # PRELOGIN: VERSION, ENCRYPTION not supported
                out = struct.pack('>BHHBHHB', 0, 11, 6, 1, 17, 1, 0xFF) + b'\x0e\0\0\0\0\0\x02'
            elif kind == 0x10:  # LOGIN7
                out = token(0xAD, b'\x01\x74\0\0\x04' + varchar('tds.py') + b'\x01\0\0\0')
                out += token(0xE3, b'\x07\x05' + COLLATION + b'\0') + token(0xE3, b'\x04' + varchar('4096') * 2) + done(0xFD, 0)
            elif kind == 0x03:
                out = rpc(body)
            else:  # attention
                out = done(0xFD, 0x20)
            for i in range(0, len(out), 4088):
                chunk = out[i:i + 4088]
                self.wfile.write(struct.pack('>BBHHBB', 4, i + 4088 >= len(out), len(chunk) + 8, 0, 1, 0) + chunk)


socketserver.ThreadingTCPServer.allow_reuse_address = True
socketserver.ThreadingTCPServer(('127.0.0.1', 1433), Connection).serve_forever()
