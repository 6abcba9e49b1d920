#!/usr/bin/env python3
"""Stand-in for Egas / ApiGaldevioCloud, the station's sales program, which these machines lack.

It plays Egas's two parts towards the updater:
  send FILE [NAME]   sends FILE to the updater's receiver on 127.0.0.1:PORT under NAME (default:
                     FILE's name): reads ACCEPT, sends a 4-byte little-endian name length, the
                     ASCII name, a 4-byte little-endian data length and the data, then prints the
                     receiver's reply (RECEIVED or FAIL).
  grant | idle | grant-s3m
                     sets the UpdatedProgress flag in MD.Sysparams as Egas does: grant puts 3
                     (update allowed) in the first character, idle 5 (all pumps idle), grant-s3m 3
                     in the second (the S3M/KTMS update). It writes the SQL Server stand-in's
                     SQLite data (--data, default $SQL_STANDIN_DATA) and prints the new flag.
"""
import argparse
import os
import socket
import sqlite3
import struct


def send(port, path, name):
    with open(path, "rb") as f:
        data = f.read()
    encoded = name.encode("ascii")
    with socket.create_connection(("127.0.0.1", port), timeout=30) as sock:
        greeting = b""
        while len(greeting) < 6:
            chunk = sock.recv(6 - len(greeting))
            if not chunk:
                break
            greeting += chunk
        if greeting != b"ACCEPT":
            raise SystemExit("no ACCEPT from the receiver: %r" % greeting)
        sock.sendall(struct.pack("<I", len(encoded)) + encoded + struct.pack("<I", len(data)) + data)
        reply = b""
        while True:
            chunk = sock.recv(64)
            if not chunk:
                break
            reply += chunk
    print(reply.decode("ascii", "replace"))


def set_flag(data_dir, position, code):
    conn = sqlite3.connect(os.path.join(data_dir, "MD.db"), isolation_level=None)
    (flag,) = conn.execute("SELECT SysValue FROM Sysparams WHERE C = 'UpdatedProgress'").fetchone()
    flag = (flag or "").ljust(2, "9")
    flag = flag[:position] + code + flag[position + 1:]
    conn.execute("UPDATE Sysparams SET SysValue = ? WHERE C = 'UpdatedProgress'", (flag,))
    conn.close()
    print(flag)


def main():
    parser = argparse.ArgumentParser(description="Egas stand-in: sends update files, grants updates")
    commands = parser.add_subparsers(dest="command", required=True)
    sender = commands.add_parser("send")
    sender.add_argument("--port", type=int, default=2015)
    sender.add_argument("file")
    sender.add_argument("name", nargs="?")
    for command in ("grant", "idle", "grant-s3m"):
        flag = commands.add_parser(command)
        flag.add_argument("--data", default=os.environ.get("SQL_STANDIN_DATA"))
    args = parser.parse_args()
    if args.command == "send":
        send(args.port, args.file, args.name or os.path.basename(args.file))
    elif not args.data:
        parser.error("--data or SQL_STANDIN_DATA names the SQL Server stand-in's data folder")
    else:
        position, code = {"grant": (0, "3"), "idle": (0, "5"), "grant-s3m": (1, "3")}[args.command]
        set_flag(args.data, position, code)


if __name__ == "__main__":
    main()
