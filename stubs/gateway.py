"""Stand-in for the I/O gateway and its nodes, answering the stub LELanioSG_LIB.dll.so.

    python3 stubs/gateway.py NODEFILE [--port N] [--com PATH]

It listens on 127.0.0.1 (port 5495 by default, as the LAN gateway) and, with --com, on a
pseudo-terminal linked at PATH (the USB gateway's COM port). Each request is a text line
"COMMAND node args..."; the reply is "OK values..." or "NG" for an unknown node, channel or
request. The nodes come from NODEFILE (see nodes.txt); DO bits, AI ranges and thermocouple
settings are held in memory while it runs.
"""
import argparse
import contextlib
import os
import socket
import threading
import tty


def load(path):
    nodes = {}
    with open(path) as file:
        for line in file:
            fields = line.split("#")[0].split()
            if fields:
                node, model, ident, di, *ai = map(int, fields)
                nodes[node] = {"model": model, "id": ident, "di": di, "ai": ai, "do": 0,
                               "range": [0] * len(ai), "tc": [[0, 0, 0, 0] for _ in ai]}
    return nodes


def answer(nodes, line):
    try:
        command, number, *values = line.split()
        node, args = nodes[int(number)], [int(value) for value in values]
        if command == "DO" and 1 <= args[0] <= 32:
            bit = 1 << (args[0] - 1)
            node["do"] = node["do"] | bit if args[1] else node["do"] & ~bit
            return "OK"
        if command == "DOALL":
            node["do"] = args[0]
            return "OK"
        if command == "GETDOALL":
            return f"OK {node['do']}"
        if command == "DIALL":
            return f"OK {node['di']}"
        if command == "MODELID":
            return f"OK {node['model']} {node['id']}"
        if command == "AIALL":
            return "OK " + " ".join(map(str, node["ai"]))
        channel = args[0]
        if not 0 <= channel < len(node["ai"]):
            return "NG"
        if command == "AI":
            return f"OK {node['ai'][channel]}"
        if command == "SETAIRANGE":
            node["range"][channel] = args[1]
            return "OK"
        if command == "GETAIRANGE":
            return f"OK {node['range'][channel]}"
        if command == "SETTC":
            node["tc"][channel] = args[1:5]
            return "OK"
        if command == "GETTC":
            return "OK " + " ".join(map(str, node["tc"][channel]))
    except (KeyError, IndexError, ValueError):
        pass
    return "NG"


def serve(nodes, lock, lines, send):
    for line in lines:
        with lock:
            reply = answer(nodes, line.decode())
        send((reply + "\n").encode())


def main():
    parser = argparse.ArgumentParser()
    parser.add_argument("nodefile")
    parser.add_argument("--port", type=int, default=5495)
    parser.add_argument("--com")
    args = parser.parse_args()
    nodes, lock = load(args.nodefile), threading.Lock()
    server = socket.create_server(("127.0.0.1", args.port))
    if args.com:
        master, slave = os.openpty()
        tty.setraw(slave)
        if os.path.lexists(args.com):
            os.remove(args.com)
        os.symlink(os.ttyname(slave), args.com)
        lines = open(master, "rb", buffering=0, closefd=False)
        threading.Thread(target=serve, args=(nodes, lock, lines, lambda data: os.write(master, data)),
                         daemon=True).start()
    print(f"gateway on 127.0.0.1:{args.port}" + (f" and {args.com}" if args.com else ""), flush=True)
    while True:
        connection, _ = server.accept()
        with connection, contextlib.suppress(OSError):
            serve(nodes, lock, connection.makefile("rb"), connection.sendall)


if __name__ == "__main__":
    main()
