#!/usr/bin/env python3
"""Stand-in for the BravaRa cloud print server (the real one commands many clients and is not
to be had). It listens on 127.0.0.1 (port 7200, or the first argument), prints each message that
a client sends, answers `online` with `welcome` and `ping` with `pong`, and sends each line typed
on its standard input to the clients as one message, e.g.
{"type": "notify", "data": {"content": "hello"}}
"""
import json
import secrets
import socket
import sys
import threading

clients = []
lock = threading.Lock()


def send(conn, message):
    """One message per write: the client parses each receive as one JSON object."""
    conn.sendall(json.dumps(message, ensure_ascii=False).encode("utf-8"))


def welcome(online):
    merchant = online.get("merchant_info") or {}
    return {"type": "welcome", "data": {
        "client_id": secrets.token_hex(8),
        "client_auth": secrets.token_hex(16),
        "merchant_code": merchant.get("MerchantCode") or "",
        "merchant_id": merchant.get("MerchantID") or 0,
        "merchant_name": merchant.get("MerchantName") or "",
        "store_id": merchant.get("StoreID") or 0,
        "store_name": merchant.get("StoreName") or "",
    }}


def serve(conn, address):
    decoder = json.JSONDecoder()
    pending = ""
    with conn:
        while True:
            data = conn.recv(65536)
            if not data:
                break
            pending += data.decode("utf-8")
            while pending.strip():
                try:
                    message, end = decoder.raw_decode(pending.lstrip())
                except ValueError:
                    break  # the rest of the message is still on its way
                pending = pending.lstrip()[end:]
                print("<- %s %s" % (address[0], json.dumps(message, ensure_ascii=False)), flush=True)
                if message.get("type") == "online":
                    send(conn, welcome(message))
                elif message.get("type") == "ping":
                    send(conn, {"type": "pong"})
    with lock:
        clients.remove(conn)
    print("-- %s:%d closed" % address, flush=True)


def accept(server):
    while True:
        conn, address = server.accept()
        with lock:
            clients.append(conn)
        print("-- %s:%d connected" % address, flush=True)
        threading.Thread(target=serve, args=(conn, address), daemon=True).start()


def main():
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 7200
    server = socket.create_server(("127.0.0.1", port))
    print("cloud server stand-in on 127.0.0.1:%d" % port, flush=True)
    threading.Thread(target=accept, args=(server,), daemon=True).start()
    for line in sys.stdin:
        if not line.strip():
            continue
        try:
            message = json.loads(line)
        except ValueError as error:
            print("-- not JSON: %s" % error, flush=True)
            continue
        with lock:
            for conn in clients:
                send(conn, message)
        print("-> %d client(s) %s" % (len(clients), json.dumps(message, ensure_ascii=False)), flush=True)


if __name__ == "__main__":
    try:
        main()
    except KeyboardInterrupt:
        pass
