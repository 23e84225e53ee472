#!/usr/bin/env python3
"""Stand-in for SQL Server: speaks just enough TDS on 127.0.0.1 for System.Data.SqlClient to log in and
send a batch, and runs each batch on a SQLite file. Usage: sqlserver.py PORT SQLITE_FILE"""
import re, socketserver, sqlite3, struct, sys


def ucs2(text):
    return text.encode('utf-16-le')


def done(status=0):
    return struct.pack('<BHHQ', 0xFD, status, 0, 0)


def token(kind, body):
    return struct.pack('<BH', kind, len(body)) + body


def bridge(sql):
    """The SQL Server-only parts of the installer's CREATE TABLE, in SQLite's terms."""
    sql = sql.replace('[dbo].', '').replace('[int] IDENTITY(1,1)', 'INTEGER')
    return re.sub(r'CLUSTERED|(TEXTIMAGE_)?ON \[PRIMARY\]', '', sql)


class Tds(socketserver.BaseRequestHandler):
    def read(self, size):
        data = b''
        while len(data) < size:
            chunk = self.request.recv(size - len(data))
            if not chunk:
                raise EOFError
            data += chunk
        return data

    def message(self):
        data, status = b'', 0
        while not status & 1:
            kind, status, length = struct.unpack('>BBH4x', self.read(8))
            data += self.read(length - 8)
        return kind, data

    def reply(self, data):
        self.request.sendall(struct.pack('>BBHHBB', 4, 1, len(data) + 8, 0, 1, 0) + data)

    def handle(self):
        database = sqlite3.connect(sys.argv[2], isolation_level=None)
        try:
            while True:
                kind, data = self.message()
                if kind == 0x12:  # PRELOGIN: version 11.0, encryption not supported
                    self.reply(bytes([0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 11, 0, 0, 0, 0, 0, 2]))
                elif kind == 0x10:  # LOGIN7
                    name = 'sqlserver.py'
                    self.reply(token(0xAD, bytes([1, 0x74, 0, 0, 4, len(name)]) + ucs2(name) + bytes([11, 0, 0, 0])) + done())
                elif kind == 1:  # SQL batch, after its headers
                    sql = data[struct.unpack('<I', data[:4])[0]:].decode('utf-16-le')
                    try:
                        database.executescript(bridge(sql))
                        self.reply(done())
                    except sqlite3.Error as error:
                        text = str(error)
                        error = struct.pack('<iBBH', 50000, 1, 16, len(text)) + ucs2(text) + struct.pack('<BBi', 0, 0, 1)
                        self.reply(token(0xAA, error) + done(2))
        except EOFError:
            database.close()


socketserver.ThreadingTCPServer.allow_reuse_address = True
socketserver.ThreadingTCPServer(('127.0.0.1', int(sys.argv[1])), Tds).serve_forever()
