#!/usr/bin/env python3
"""Stand-in for the board under test: a device, not rebuilt. It only lets MiShell's serial
code run against something that answers.

    python3 stubs/fake_board.py [PORT] [--silent]

It opens a pseudo-terminal pair in raw mode, links PORT (default COM9) in the working folder to
it (Mono opens a port name as a path), and lists PORT under HKLM\\HARDWARE\\DEVICEMAP\\SERIALCOMM
in Mono's registry, where MiShell's port list looks. It speaks the DMAC framing: STX, 3-digit
length, payload, 2 upper-case hex checksum (sum mod 256), ETX; a good frame is answered by ACK,
XOFF, the same frame, XON; a bad length or checksum by NACK, XOFF, XON. A command without STX
that ends with CR (MIMU framing) is answered by its first 8 characters, padded with spaces, and
'>'. Each command received is printed as "RX <command>". With --silent nothing is answered.
The link and the registry entry are removed when it stops (SIGTERM or SIGINT).
"""
import os
import pty
import select
import signal
import sys
import tty
import xml.etree.ElementTree as ET

STX, ETX, ACK, NACK, XOFF, XON, CR = 0x02, 0x03, 0x06, 0x15, 0x13, 0x1A, 0x0D
REGISTRY = "/etc/mono/registry/LocalMachine/hardware/devicemap/serialcomm"
VALUE_NAME = "\\Device\\MiShellFakeBoard"


def registry(port):
    """Adds PORT to Mono's SERIALCOMM key, or removes our entry when port is None."""
    path = os.path.join(REGISTRY, "values.xml")
    os.makedirs(REGISTRY, exist_ok=True)
    root = ET.parse(path).getroot() if os.path.exists(path) else ET.Element("values")
    for value in root.findall("value"):
        if value.get("name") == VALUE_NAME:
            root.remove(value)
    if port is not None:
        value = ET.SubElement(root, "value", name=VALUE_NAME, type="string")
        value.text = port
    ET.ElementTree(root).write(path)


def checksum(payload):
    return ("%02X" % (sum(payload) % 256)).encode()


def answer(frame):
    """The answer to one DMAC frame, STX to ETX included."""
    length, payload, chk = frame[1:4], frame[4:-3], frame[-3:-1]
    if not length.isdigit() or int(length) != len(payload) or chk != checksum(payload):
        return bytes([NACK, XOFF, XON])
    return bytes([ACK, XOFF, STX]) + length + payload + chk + bytes([ETX, XON])


def main():
    args = [a for a in sys.argv[1:] if not a.startswith("--")]
    silent = "--silent" in sys.argv
    port = args[0] if args else "COM9"
    master, slave = pty.openpty()
    tty.setraw(master)
    tty.setraw(slave)
    link = os.path.abspath(port)
    if os.path.lexists(link):
        os.remove(link)
    os.symlink(os.ttyname(slave), link)
    registry(port)

    def stop(*_):
        os.remove(link)
        registry(None)
        sys.exit(0)

    signal.signal(signal.SIGTERM, stop)
    signal.signal(signal.SIGINT, stop)
    print("READY " + port, flush=True)

    buffer = b""
    while True:
        select.select([master], [], [])
        buffer += os.read(master, 4096)
        while buffer:
            if buffer[0] == STX:
                end = buffer.find(bytes([ETX]))
                if end == -1:
                    break
                frame, buffer = buffer[:end + 1], buffer[end + 1:]
                print("RX " + frame[4:-3].decode("latin-1"), flush=True)
                reply = answer(frame)
            else:
                end = buffer.find(bytes([CR]))
                if end == -1:
                    break
                command, buffer = buffer[:end], buffer[end + 1:]
                print("RX " + command.decode("latin-1"), flush=True)
                reply = command[:8].ljust(8) + b">"
            if not silent:
                os.write(master, reply)


if __name__ == "__main__":
    main()
