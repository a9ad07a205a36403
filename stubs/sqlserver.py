# Stand-in for Microsoft SQL Server: speaks the TDS 7.4 that System.Data.SqlClient sends on 127.0.0.1:1433
# and runs the SQL on one in-memory SQLite database shared by all connections.
import re, socket, socketserver, sqlite3, struct, threading

db = sqlite3.connect(':memory:', check_same_thread=False, isolation_level=None)
lock = threading.Lock()
COLLATION = b'\x09\x04\xd0\x00\x34'
NVARCHAR = b'\xe7\x40\x1f' + COLLATION

def b_varchar(s): return bytes([len(s)]) + s.encode('utf-16le')
def us_varchar(s): return struct.pack('<H', len(s)) + s.encode('utf-16le')
def token(t, body): return bytes([t]) + struct.pack('<H', len(body)) + body
def done(status=0, count=0): return b'\xfd' + struct.pack('<HHQ', status, 0, count)

def error(message):
    body = struct.pack('<iBB', 50000, 1, 16) + us_varchar(message) + b_varchar('') + b_varchar('')
    return token(0xAA, body + struct.pack('<i', 1)) + done(2)

def read_value(d, p):
    t = d[p]
    if t == 0xE7:
        n, = struct.unpack_from('<H', d, p + 8)
        if n == 0xFFFF: return None, p + 10
        return d[p + 10:p + 10 + n].decode('utf-16le'), p + 10 + n
    p += 4 if t == 0x6C else 2
    n, v = d[p], d[p + 1:p + 1 + d[p]]
    if not n: return None, p + 1
    if t == 0x6D: return struct.unpack('<d' if n == 8 else '<f', v)[0], p + 1 + n
    if t == 0x6C: return (1 if v[0] else -1) * int.from_bytes(v[1:], 'little') / 10 ** d[p - 1], p + 1 + n
    return int.from_bytes(v, 'little', signed=t == 0x26), p + 1 + n

def nvarchar(v):
    b = str(v).encode('utf-16le')
    return struct.pack('<H', len(b)) + b

def column(values):
    values = [v for v in values if v is not None]
    if values and all(type(v) is int for v in values):
        size = 4 if all(-2**31 <= v < 2**31 for v in values) else 8
        return bytes([0x26, size]), lambda v: bytes([size]) + v.to_bytes(size, 'little', signed=True)
    if values and all(type(v) in (int, float) for v in values):
        return b'\x6d\x08', lambda v: b'\x08' + struct.pack('<d', v)
    return NVARCHAR, nvarchar

def run(sql, params={}):
    browse = 'NO_BROWSETABLE ON' in sql
    sql = re.sub(r'SET \w+ O(N|FF);?', '', sql) if browse else sql
    with lock:
        try:
            cur = db.execute(sql, params)
            rows = cur.fetchall()
            table = browse and re.search(r'FROM\W+(\w+)', sql, re.I)[1]
            keys = browse and {c[1]: c[5] for c in db.execute('PRAGMA table_info(%s)' % table)}
        except Exception as e:
            return error(str(e))
    if cur.description is None:
        return done(0x10, cur.rowcount) if cur.rowcount >= 0 else done()
    names = [c[0] for c in cur.description]
    types = [column([r[i] for r in rows]) for i in range(len(names))]
    meta = struct.pack('<H', len(names)) + b''.join(
        b'\0\0\0\0\x01\0' + t + b_varchar(n) for n, (t, _) in zip(names, types))
    out = b'\x81' + meta
    if browse:
        out += token(0xA4, b'\x01' + us_varchar(table)) + token(0xA5, b''.join(
            bytes([i + 1, n in keys, 4 if n not in keys else 8 if keys[n] else 0]) for i, n in enumerate(names)))
    for r in rows:
        out += b'\xd1' + b''.join((b'\xff\xff' if t == NVARCHAR else b'\0') if v is None else f(v)
                                  for v, (t, f) in zip(r, types))
    return out + done(0x10, len(rows))

def rpc(d):
    n, = struct.unpack_from('<H', d, 0)
    if n != 0xFFFF:
        return error('Could not find stored procedure ' + d[2:2 + 2 * n].decode('utf-16le'))
    p, args = 6, []
    while p < len(d):
        name = d[p + 1:p + 1 + 2 * d[p]].decode('utf-16le')
        v, p = read_value(d, p + 2 + 2 * d[p])
        args.append((name[1:], v))
    return run(args[0][1], dict(args[2:]))

def receive(conn):
    data = b''
    while True:
        head = conn.recv(8, socket.MSG_WAITALL)
        if len(head) < 8: return None, None
        n = struct.unpack('>H', head[2:4])[0] - 8
        data += conn.recv(n, socket.MSG_WAITALL)
        if head[1] & 1: return head[0], data

def send(conn, data):
    for i in range(0, len(data), 4000):
        part = data[i:i + 4000]
        conn.sendall(struct.pack('>BBHHBB', 4, i + 4000 >= len(data), len(part) + 8, 0, 1, 0) + part)

class Handler(socketserver.BaseRequestHandler):
    def handle(self):
        try:
            while True:
                kind, d = receive(self.request)
                if kind is None: return
                if kind == 0x12:
                    reply = b'\x00\x00\x0b\x00\x06\x01\x00\x11\x00\x01\xff\x0f\0\0\0\0\0\x02'
                elif kind == 0x10:
                    reply = (token(0xE3, b'\x07\x05' + COLLATION + b'\0')
                             + token(0xAD, b'\x01\x74\x00\x00\x04' + b_varchar('sqlserver.py') + b'\x0f\0\0\0') + done())
                else:
                    d = d[struct.unpack_from('<I', d)[0]:]
                    reply = rpc(d) if kind == 3 else run(d.decode('utf-16le'))
                send(self.request, reply)
        except OSError:
            pass

socketserver.ThreadingTCPServer.allow_reuse_address = True
socketserver.ThreadingTCPServer.daemon_threads = True
socketserver.ThreadingTCPServer(('127.0.0.1', 1433), Handler).serve_forever()
