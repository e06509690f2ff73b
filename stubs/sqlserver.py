# Stand-in for SQL Server: just enough TDS for SqlClient; prints each batch and request.
# Usage: python3 stubs/sqlserver.py DB... (prints its port first)
import re, socket, struct, sys

REQUESTS = {5: ('BEGIN', 8), 7: ('COMMIT', 9), 8: ('ROLLBACK', 10)}
DESCRIPTOR = b'\x08' + b'\x01' * 8


def token(kind, body):
    return bytes([kind]) + struct.pack('<H', len(body)) + body


def done(status=0):
    return b'\xfd' + struct.pack('<HHQ', status, 0, 0)


def answer(kind, data):
    if kind == 0x12:
        return b'\0\0\x0b\0\x06\x01\0\x11\0\x01\xff' + bytes([15, 0, 0, 0, 0, 0, 2])
    if kind == 0x10:
        return token(0xAD, b'\x01\x74\0\0\x04\0' + bytes([15, 0, 0, 0])) + done()
    body = data[struct.unpack('<I', data[:4])[0]:]
    if kind == 0x0E:
        name, change = REQUESTS[struct.unpack('<H', body[:2])[0]]
        print(name, flush=True)
        values = DESCRIPTOR + b'\0' if change == 8 else b'\0' + DESCRIPTOR
        return token(0xE3, bytes([change]) + values) + done()
    sql = body.decode('utf-16-le')
    print(sql, flush=True)
    use = re.match(r'\s*USE \[(.*)\]', sql, re.I)
    if use and use[1] not in sys.argv[1:]:
        text = f"Database '{use[1]}' does not exist.".encode('utf-16-le')
        return token(0xAA, struct.pack('<IBBH', 911, 1, 16, len(text) // 2) + text + bytes(6)) + done(2)
    return done()


server = socket.create_server(('127.0.0.1', 0))
print(server.getsockname()[1], flush=True)
while True:
    conn = server.accept()[0]
    stream = conn.makefile('rb')
    data, head = b'', stream.read(8)
    while len(head) == 8:
        data += stream.read(struct.unpack('>H', head[2:4])[0] - 8)
        if head[1] & 1:
            reply = answer(head[0], data)
            conn.sendall(struct.pack('>BBHHBB', 4, 1, len(reply) + 8, 0, 1, 0) + reply)
            data = b''
        head = stream.read(8)
    conn.close()
