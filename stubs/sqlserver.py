#!/usr/bin/env python3
"""Stand-in for the station's SQL Server, which these machines cannot have.

It speaks the part of TDS 7.4 that the updater's System.Data.SqlClient calls use, on 127.0.0.1,
and hands the SQL to SQLite, which does the real work:
  PRELOGIN (no encryption), LOGIN7 (the one SQL login of --login; integrated logins are refused,
  as for a Windows account without rights on the database), SQL batches, and
  RPC sp_executesql with NVARCHAR and INT parameters; result sets, row counts, and SQLite's
  errors as ERROR tokens.
The schemas (MD, CHXD) are SQLite databases attached under those names, in the data folder.
A new data folder is made from the schema file (CREATE SCHEMA becomes ATTACH; GO ends a batch).
Only 'TOP n' is rewritten (to LIMIT n); getdate() is registered.

    python3 sqlserver.py --port 14330 --data DIR [--schema JalreNia/db/schema.sql] [--login sa:station]
"""
import argparse
import datetime
import glob
import os
import re
import socketserver
import sqlite3
import struct

NOT_ENCRYPTED = 2
COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])  # SQL_Latin1_General_CP1_CI_AS
DONE_MORE, DONE_ERROR, DONE_COUNT, DONE_ATTN = 0x01, 0x02, 0x10, 0x20
MAIN_DB = "dbo.db"


def b_varchar(text):
    data = text.encode("utf-16-le")
    return bytes([len(text)]) + data


def us_varchar(text):
    return struct.pack("<H", len(text)) + text.encode("utf-16-le")


def connect(data_dir):
    conn = sqlite3.connect(os.path.join(data_dir, MAIN_DB), isolation_level=None, check_same_thread=False)
    conn.create_function("getdate", 0, lambda: datetime.datetime.now().strftime("%Y-%m-%d %H:%M:%S.%f")[:-3])
    for path in sorted(glob.glob(os.path.join(data_dir, "*.db"))):
        name = os.path.splitext(os.path.basename(path))[0]
        if os.path.basename(path) != MAIN_DB:
            conn.execute("ATTACH DATABASE ? AS " + name, (path,))
    return conn


def statements(sql):
    """Splits SQL at the semicolons that end whole statements."""
    parts, current = [], ""
    for piece in sql.split(";"):
        current += piece + ";"
        if sqlite3.complete_statement(current):
            if current.strip(" \t\r\n;"):
                parts.append(current)
            current = ""
    if current.strip(" \t\r\n;"):
        parts.append(current)
    return parts


def rewrite(stmt):
    match = re.match(r"(?is)^\s*select\s+top\s*\(?\s*(\d+)\s*\)?\s+(.*?)[\s;]*$", stmt)
    if match:
        return "SELECT %s LIMIT %s" % (match.group(2), match.group(1))
    return stmt


def create_database(data_dir, schema_path):
    os.makedirs(data_dir, exist_ok=True)
    with open(schema_path, encoding="utf-8") as f:
        batches = re.split(r"(?im)^\s*GO\s*$", f.read())
    conn = connect(data_dir)
    for batch in batches:
        for stmt in statements(batch):
            match = re.match(r"(?is)^\s*(?:--[^\n]*\n\s*)*create\s+schema\s+(\w+)[\s;]*$", stmt)
            if match:
                name = match.group(1)
                conn.execute("ATTACH DATABASE ? AS " + name, (os.path.join(data_dir, name + ".db"),))
            else:
                conn.execute(stmt)
    conn.close()


class Reader:
    def __init__(self, data, pos=0):
        self.data, self.pos = data, pos

    def take(self, n):
        chunk = self.data[self.pos:self.pos + n]
        if len(chunk) < n:
            raise ValueError("short TDS message")
        self.pos += n
        return chunk

    def u8(self):
        return self.take(1)[0]

    def u16(self):
        return struct.unpack("<H", self.take(2))[0]

    def u32(self):
        return struct.unpack("<I", self.take(4))[0]

    def u64(self):
        return struct.unpack("<Q", self.take(8))[0]

    def text(self, chars):
        return self.take(chars * 2).decode("utf-16-le")

    def done(self):
        return self.pos >= len(self.data)


def read_param(r):
    """One RPC parameter: (name, value). NVARCHAR/VARCHAR/NCHAR (also as MAX) and INTN only."""
    name = r.text(r.u8())
    r.u8()  # status flags
    tds_type = r.u8()
    if tds_type in (0xE7, 0xEF, 0xA7, 0xAF):
        max_len = r.u16()
        r.take(5)
        codec = "utf-16-le" if tds_type in (0xE7, 0xEF) else "latin-1"
        if max_len == 0xFFFF:
            total = r.u64()
            if total == 0xFFFFFFFFFFFFFFFF:
                return name, None
            data = b""
            while True:
                size = r.u32()
                if size == 0:
                    break
                data += r.take(size)
            return name, data.decode(codec)
        size = r.u16()
        return name, None if size == 0xFFFF else r.take(size).decode(codec)
    if tds_type == 0x26:
        r.u8()
        size = r.u8()
        if size == 0:
            return name, None
        return name, int.from_bytes(r.take(size), "little", signed=True)
    raise ValueError("parameter type 0x%02X is not supported by this stand-in" % tds_type)


def is_int_column(values):
    """INT where every value is a 32-bit integer or NULL; any other column goes as NVARCHAR(MAX) text."""
    return any(v is not None for v in values) and all(
        v is None or (isinstance(v, int) and -2**31 <= v < 2**31) for v in values)


def result_set(description, rows):
    columns = list(zip(*rows)) if rows else [[] for _ in description]
    ints = [is_int_column(values) for values in columns]
    out = bytearray(b"\x81" + struct.pack("<H", len(description)))
    for column, is_int in zip(description, ints):
        out += struct.pack("<IH", 0, 0x0001)
        out += b"\x26\x04" if is_int else b"\xE7\xFF\xFF" + COLLATION
        out += b_varchar(column[0])
    for row in rows:
        out += b"\xD1"
        for value, is_int in zip(row, ints):
            if is_int:
                out += b"\x00" if value is None else b"\x04" + struct.pack("<i", value)
            elif value is None:
                out += struct.pack("<Q", 0xFFFFFFFFFFFFFFFF)
            else:
                data = str(value).encode("utf-16-le")
                out += struct.pack("<QI", len(data), len(data)) + data if data else struct.pack("<Q", 0)
                out += struct.pack("<I", 0)
    return bytes(out)


def done_token(token, status, count):
    return bytes([token]) + struct.pack("<HHQ", status, 0, count)


def error_token(message, number=50000, severity=16):
    body = struct.pack("<IBB", number, 1, severity) + us_varchar(message) + b_varchar("sqlserver-standin") + b_varchar("") + struct.pack("<I", 1)
    return b"\xAA" + struct.pack("<H", len(body)) + body


def env_change(kind, new, old):
    body = bytes([kind]) + new + old
    return b"\xE3" + struct.pack("<H", len(body)) + body


class Handler(socketserver.BaseRequestHandler):
    def recv_exact(self, n):
        data = b""
        while len(data) < n:
            chunk = self.request.recv(n - len(data))
            if not chunk:
                raise ConnectionError("client closed")
            data += chunk
        return data

    def receive(self):
        payload, kind = b"", None
        while True:
            header = self.recv_exact(8)
            kind, status, length = header[0], header[1], struct.unpack(">H", header[2:4])[0]
            payload += self.recv_exact(length - 8)
            if status & 0x01:
                return kind, payload

    def send(self, kind, payload):
        size = self.packet_size - 8
        chunks = [payload[i:i + size] for i in range(0, len(payload), size)] or [b""]
        for number, chunk in enumerate(chunks, 1):
            status = 0x01 if number == len(chunks) else 0x00
            self.request.sendall(struct.pack(">BBHHBB", kind, status, len(chunk) + 8, 0, number % 256, 0) + chunk)

    def handle(self):
        self.packet_size = 4096
        self.conn = None
        try:
            kind, payload = self.receive()
            if kind == 0x12:
                self.send(0x04, self.prelogin_reply())
                kind, payload = self.receive()
            if kind != 0x10:
                return
            if not self.login_allowed(payload):
                self.send(0x04, error_token("Login failed", 18456, 14) + done_token(0xFD, DONE_ERROR, 0))
                return
            self.send(0x04, self.login(payload))
            while True:
                kind, payload = self.receive()
                if kind == 0x01:
                    self.send(0x04, self.batch(payload))
                elif kind == 0x03:
                    self.send(0x04, self.rpc(payload))
                elif kind == 0x06:
                    self.send(0x04, done_token(0xFD, DONE_ATTN, 0))
        except (ConnectionError, OSError):
            pass
        finally:
            if self.conn is not None:
                self.conn.close()

    def prelogin_reply(self):
        options = [(0x00, bytes([15, 0, 0x07, 0xD0, 0, 0])), (0x01, bytes([NOT_ENCRYPTED])),
                   (0x02, b"\x00"), (0x03, b""), (0x04, b"\x00")]
        offset = len(options) * 5 + 1
        head, body = b"", b""
        for token, data in options:
            head += struct.pack(">BHH", token, offset + len(body), len(data))
            body += data
        return head + b"\xFF" + body

    def login_allowed(self, payload):
        """Only a SQL login (no integrated security flag) with the user and password of --login."""
        if payload[25] & 0x80:
            return False
        user_offset, user_chars, password_offset, password_chars = struct.unpack("<HHHH", payload[40:48])
        user = Reader(payload, user_offset).text(user_chars)
        # LOGIN7 sends each byte of the password with its nibbles swapped, then XORed with 0xA5.
        hidden = payload[password_offset:password_offset + 2 * password_chars]
        password = bytes((((b ^ 0xA5) & 0x0F) << 4) | ((b ^ 0xA5) >> 4) for b in hidden).decode("utf-16-le")
        return (user, password) == self.server.login

    def login(self, payload):
        r = Reader(payload)
        requested = struct.unpack("<I", payload[8:12])[0]
        if 512 <= requested <= 32767:
            self.packet_size = requested
        db_offset, db_chars = struct.unpack("<HH", payload[68:72])
        database = Reader(payload, db_offset).text(db_chars) if db_chars else "master"
        self.conn = connect(self.server.data_dir)
        size = str(self.packet_size)
        ack = b"\x01" + bytes([0x74, 0x00, 0x00, 0x04]) + b_varchar("Microsoft SQL Server") + bytes([15, 0, 0x07, 0xD0])
        return (env_change(1, b_varchar(database), b_varchar("master"))
                + env_change(7, bytes([5]) + COLLATION, b"\x00")
                + env_change(4, b_varchar(size), b_varchar(size))
                + b"\xAD" + struct.pack("<H", len(ack)) + ack
                + done_token(0xFD, 0, 0))

    def execute(self, sql, params, in_proc):
        """Runs each statement; the tokens of all but the closing DONE/DONEPROC."""
        out, more = b"", DONE_MORE
        done = 0xFF if in_proc else 0xFD
        try:
            for stmt in statements(sql):
                cursor = self.conn.execute(rewrite(stmt), params)
                if cursor.description:
                    rows = cursor.fetchall()
                    out += result_set(cursor.description, rows) + done_token(done, DONE_COUNT | more, len(rows))
                elif cursor.rowcount >= 0:
                    out += done_token(done, DONE_COUNT | more, cursor.rowcount)
                else:
                    out += done_token(done, more, 0)
        except (sqlite3.Error, ValueError) as error:
            return out + error_token(str(error)), True
        return out, False

    def batch(self, payload):
        headers = struct.unpack("<I", payload[:4])[0]
        out, failed = self.execute(payload[headers:].decode("utf-16-le"), {}, False)
        return out + done_token(0xFD, DONE_ERROR if failed else 0, 0)

    def rpc(self, payload):
        r = Reader(payload, struct.unpack("<I", payload[:4])[0])
        name_len = r.u16()
        proc = r.u16() if name_len == 0xFFFF else r.text(name_len)
        r.u16()
        try:
            params = []
            while not r.done():
                params.append(read_param(r))
            if proc not in (10, "sp_executesql"):
                raise ValueError("only sp_executesql is supported by this stand-in")
            sql = params[0][1]
            values = {name.lstrip("@"): value for name, value in params[2:]}
        except ValueError as error:
            return error_token(str(error)) + done_token(0xFE, DONE_ERROR, 0)
        out, failed = self.execute(sql, values, True)
        return out + b"\x79" + struct.pack("<i", 0) + done_token(0xFE, DONE_ERROR if failed else 0, 0)


class Server(socketserver.ThreadingTCPServer):
    daemon_threads = True
    allow_reuse_address = True


def main():
    here = os.path.dirname(os.path.abspath(__file__))
    parser = argparse.ArgumentParser(description="TDS stand-in for SQL Server, backed by SQLite")
    parser.add_argument("--port", type=int, default=14330)
    parser.add_argument("--data", required=True, help="folder of the SQLite databases")
    parser.add_argument("--schema", default=os.path.join(here, "..", "JalreNia", "db", "schema.sql"))
    parser.add_argument("--login", default="sa:station", help="the SQL login USER:PASSWORD it accepts")
    args = parser.parse_args()
    if not os.path.exists(os.path.join(args.data, MAIN_DB)):
        create_database(args.data, args.schema)
    server = Server(("127.0.0.1", args.port), Handler)
    server.data_dir = args.data
    server.login = tuple(args.login.split(":", 1))
    print("sqlserver stand-in on 127.0.0.1:%d, data in %s" % (args.port, args.data), flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
