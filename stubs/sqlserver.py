#!/usr/bin/env python3
"""Stand-in for the SolsaRa SQL Server database (the SolsaRaDb connection string).

Listens where web.config's SolsaRaDb connection string points (Data Source=host,port), speaks
enough TDS 7.4 for Mono's SqlClient without TLS, and runs each parameterized command (sp_executesql)
on the back-office stand-in's SQLite database, with T-SQL's ISNULL and [dbo]. translated. Result
columns are sent as FLOAT, which is what PaymentDb reads.

usage: sqlserver.py WEB_CONFIG SQLITE_DB
"""
import datetime
import re
import socketserver
import sqlite3
import struct
import sys
import xml.etree.ElementTree as ET

COLLATION = b"\x09\x04\xd0\x00\x34"  # Latin1_General_CI_AS


def packet(kind, payload):
    return struct.pack(">BBHHBB", kind, 1, len(payload) + 8, 0, 1, 0) + payload


def b_varchar(text):
    return bytes([len(text)]) + text.encode("utf-16-le")


def done(token, status, rows=0):
    return struct.pack("<BHHQ", token, status, 0xC1, rows)


def prelogin_reply():
    options = [(0, b"\x10\x00\x00\x00\x00\x00"), (1, b"\x02"), (2, b"\x00"), (3, b"\x00\x00\x00\x00"), (4, b"\x00")]
    offset, head, data = 5 * len(options) + 1, b"", b""
    for token, value in options:
        head += struct.pack(">BHH", token, offset + len(data), len(value))
        data += value
    return head + b"\xff" + data


def login_reply():
    ack = b"\x01" + struct.pack(">I", 0x74000004) + b_varchar("SolsaRa stand-in") + b"\x10\x00\x00\x00"
    collation = b"\x07" + bytes([len(COLLATION)]) + COLLATION + b"\x00"
    return (b"\xad" + struct.pack("<H", len(ack)) + ack
            + b"\xe3" + struct.pack("<H", len(collation)) + collation
            + done(0xFD, 0))


def error_reply(message):
    body = (struct.pack("<IBB", 50000, 1, 16) + struct.pack("<H", len(message)) + message.encode("utf-16-le")
            + b_varchar("sqlserver.py") + b_varchar("") + struct.pack("<I", 1))
    return b"\xaa" + struct.pack("<H", len(body)) + body + done(0xFD, 0x02) + b"\x79\x00\x00\x00\x00" + done(0xFE, 0x02)


def read_value(data, pos):
    """Reads one RPC parameter's type info and value; returns (value, new position)."""
    kind = data[pos]
    pos += 1
    if kind in (0xE7, 0xEF):  # NVARCHAR, NCHAR: max length, collation, length, UTF-16 text
        size = struct.unpack_from("<H", data, pos + 7)[0]
        pos += 9
        if size == 0xFFFF:
            return None, pos
        return data[pos:pos + size].decode("utf-16-le"), pos + size
    # fixed-size nullable types: max length byte, then length byte and value
    size = data[pos + 1]
    raw = data[pos + 2:pos + 2 + size]
    pos += 2 + size
    if size == 0:
        return None, pos
    if kind == 0x6F:  # DATETIMN: days since 1900-01-01 and 1/300 s since midnight
        days, ticks = struct.unpack("<iI", raw)
        moment = datetime.datetime(1900, 1, 1) + datetime.timedelta(days=days, milliseconds=round(ticks * 10 / 3))
        return moment.strftime("%Y-%m-%d %H:%M:%S.%f")[:23], pos
    if kind == 0x6D:  # FLTN
        return struct.unpack("<d" if size == 8 else "<f", raw)[0], pos
    return int.from_bytes(raw, "little", signed=True), pos  # INTN, BITN


def parse_rpc(data):
    """sp_executesql: statement, parameter declarations, then the named values."""
    pos = struct.unpack_from("<I", data, 0)[0]
    name_len = struct.unpack_from("<H", data, pos)[0]
    pos += 4 if name_len == 0xFFFF else 2 + 2 * name_len
    pos += 2
    values = []
    while pos < len(data):
        name_chars = data[pos]
        name = data[pos + 1:pos + 1 + 2 * name_chars].decode("utf-16-le")
        pos += 1 + 2 * name_chars + 1
        value, pos = read_value(data, pos)
        values.append((name, value))
    statement = values[0][1]
    params = {name.lstrip("@"): value for name, value in values[2:]}
    return statement, params


def run(statement, params):
    sql = re.sub(r"\bISNULL\s*\(", "IFNULL(", statement, flags=re.I).replace("[dbo].", "")
    with sqlite3.connect(DATABASE) as db:
        rows = db.execute(sql, params).fetchall()
    columns = len(rows[0]) if rows else 1
    reply = b"\x81" + struct.pack("<H", columns)
    for _ in range(columns):
        reply += struct.pack("<IH", 0, 0x09) + b"\x6d\x08" + b_varchar("")
    for row in rows:
        reply += b"\xd1" + b"".join(b"\x08" + struct.pack("<d", float(v)) if v is not None else b"\x00" for v in row)
    return reply + done(0xFD, 0x10, len(rows)) + b"\x79\x00\x00\x00\x00" + done(0xFE, 0)


class Session(socketserver.BaseRequestHandler):
    def message(self):
        kind, payload = None, b""
        while True:
            head = self.receive(8)
            if head is None:
                return None, None
            kind, status, length = struct.unpack(">BBH", head[:4])
            payload += self.receive(length - 8) or b""
            if status & 1:
                return kind, payload

    def receive(self, size):
        data = b""
        while len(data) < size:
            chunk = self.request.recv(size - len(data))
            if not chunk:
                return None
            data += chunk
        return data

    def handle(self):
        while True:
            kind, payload = self.message()
            if kind is None:
                return
            if kind == 0x12:
                reply = prelogin_reply()
            elif kind == 0x10:
                reply = login_reply()
            elif kind == 0x03:
                try:
                    reply = run(*parse_rpc(payload))
                except Exception as error:  # the client gets it as a SqlException
                    reply = error_reply(str(error))
            elif kind == 0x06:
                reply = done(0xFD, 0x20)
            else:
                reply = error_reply("only parameterized commands are served")
            self.request.sendall(packet(0x04, reply))


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


if __name__ == "__main__":
    config, DATABASE = sys.argv[1], sys.argv[2]
    connection = ET.parse(config).find("connectionStrings/add[@name='SolsaRaDb']").get("connectionString")
    host, port = re.search(r"Data Source=([^,;]+),(\d+)", connection).groups()
    Server((host, int(port)), Session).serve_forever()
