#!/usr/bin/python3
"""SQL Server stand-in: a small TDS listener on 127.0.0.1:1433 that logs in the clients of
System.Data.SqlClient without TLS and hands each statement on to PostgreSQL, which does the real work.
It serves only what this project sends: SQL batches, sp_executesql calls with int and nvarchar
parameters, and results of integer and text columns."""
import re
import socketserver
import struct

import psycopg2

POSTGRES = dict(host='127.0.0.1', port=5433, user='postgres')
PACKET_SIZE = 4096
COLLATION = bytes.fromhex('0904d00034')
INTEGER_TYPES = (20, 21, 23)  # int8, int2 and int4: all sent as int, which SQL Server's COUNT gives


def b_varchar(text):
    return bytes([len(text)]) + text.encode('utf-16-le')


def token(kind, body):
    return struct.pack('<BH', kind, len(body)) + body


def done(kind, status, count):
    return struct.pack('<BHHQ', kind, status, 0, count)


def error(message):
    body = struct.pack('<iBBH', 50000, 1, 16, len(message)) + message.encode('utf-16-le')
    return token(0xAA, body + b_varchar('') + b_varchar('') + struct.pack('<i', 1))


def translate(sql):
    """T-SQL to PostgreSQL: [name] to "name", SELECT TOP (n) to LIMIT n, @name to a bound parameter."""
    sql = re.sub(r'\[([^\]]*)\]', r'"\1"', sql.replace('%', '%%'))
    sql = re.sub(r'^(\s*SELECT\s+)TOP \((\d+)\)(.*)$', r'\1\3 LIMIT \2', sql, flags=re.S | re.I)
    return re.sub(r'@(\w+)', r'%(\1)s', sql)


def rpc_parameters(body):
    """The parameters of sp_executesql (FF FF 0A 00 and two option bytes first): @stmt, @params, then
    the statement's own, INTN or nvarchar."""
    position, values = 6, []
    while position < len(body):
        length = body[position]
        name = body[position + 1:position + 1 + 2 * length].decode('utf-16-le')
        position += 2 + 2 * length
        if body[position] == 0x26:
            size = body[position + 2]
            data = body[position + 3:position + 3 + size]
            values.append((name, int.from_bytes(data, 'little', signed=True) if size else None))
            position += 3 + size
        else:
            size = struct.unpack_from('<H', body, position + 8)[0]
            data = body[position + 10:position + 10 + size]
            values.append((name, None if size == 0xFFFF else data.decode('utf-16-le')))
            position += 10 + (0 if size == 0xFFFF else size)
    return values[0][1], {name.lstrip('@'): value for name, value in values[2:]}


class Session(socketserver.BaseRequestHandler):
    def receive(self, count):
        data = b''
        while len(data) < count:
            chunk = self.request.recv(count - len(data))
            if not chunk:
                raise EOFError
            data += chunk
        return data

    def read(self):
        """One message: packets until the one whose status has bit 0x01."""
        message = b''
        while True:
            kind, status, length = struct.unpack('>BBH', self.receive(8)[:4])
            message += self.receive(length - 8)
            if status & 0x01:
                return kind, message

    def send(self, data):
        step = PACKET_SIZE - 8
        for start in range(0, len(data), step):
            part = data[start:start + step]
            last = start + step >= len(data)
            self.request.sendall(struct.pack('>BBHHBB', 4, last, len(part) + 8, 0, 1, 0) + part)

    def handle(self):
        try:
            self.read()
            # PRELOGIN: VERSION, and ENCRYPTION 0x02, not supported, so no TLS at all.
            self.send(bytes([0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 10, 50, 0, 0, 0, 0, 2]))
            self.login(self.read()[1])
            while True:
                kind, body = self.read()
                body = body[struct.unpack_from('<I', body)[0]:]
                if kind == 1:
                    self.send(self.execute(body.decode('utf-16-le'), {}, 0xFD))
                elif kind == 3:
                    result = self.execute(*rpc_parameters(body), 0xFF)
                    self.send(result + struct.pack('<Bi', 0x79, 0) + done(0xFE, 0, 0))
        except EOFError:
            pass
        finally:
            if getattr(self, 'database', None):
                self.database.close()

    def login(self, login):
        offset, length = struct.unpack_from('<HH', login, 68)
        name = login[offset:offset + 2 * length].decode('utf-16-le')
        try:
            self.database = psycopg2.connect(dbname=name, **POSTGRES)
        except psycopg2.Error as e:
            self.send(error(str(e).strip()) + done(0xFD, 2, 0))
            raise EOFError
        self.database.autocommit = True
        reply = token(0xE3, bytes([1]) + b_varchar(name) + b_varchar(name))
        reply += token(0xE3, bytes([7, 5]) + COLLATION + bytes([0]))
        reply += token(0xAD, bytes.fromhex('01730B0003') + b_varchar('PostgreSQL') + bytes([10, 50, 0, 0]))
        self.send(reply + done(0xFD, 0, 0))

    def execute(self, sql, parameters, done_kind):
        cursor = self.database.cursor()
        try:
            cursor.execute(translate(sql), parameters)
        except psycopg2.Error as e:
            return error(str(e).strip()) + done(done_kind, 2, 0)
        result = b''
        if cursor.description:
            integers = [column.type_code in INTEGER_TYPES for column in cursor.description]
            result = struct.pack('<BH', 0x81, len(integers))
            for column, integer in zip(cursor.description, integers):
                result += struct.pack('<IH', 0, 1) + (b'\x26\x04' if integer else b'\xe7\x40\x1f' + COLLATION)
                result += b_varchar(column.name)
            for row in cursor:
                result += b'\xd1'
                for value, integer in zip(row, integers):
                    if value is None:
                        result += b'\x00' if integer else b'\xff\xff'
                    elif integer:
                        result += b'\x04' + struct.pack('<i', value)
                    else:
                        text = str(value).encode('utf-16-le')
                        result += struct.pack('<H', len(text)) + text
        return result + done(done_kind, 0x10, max(cursor.rowcount, 0))


if __name__ == '__main__':
    socketserver.ThreadingTCPServer.allow_reuse_address = True
    socketserver.ThreadingTCPServer.daemon_threads = True
    socketserver.ThreadingTCPServer(('127.0.0.1', 1433), Session).serve_forever()
