#!/usr/bin/env python3
"""Stand-in for the hardware DeviceManager talks to, for machines without it. It speaks the wire
formats of the program's Host, Loader, FormLoader and TPv3 classes:

- a host controller on UDP 65534 with its loader, and an RS-485 bus of up to three devices of
  the types that devices.json describes;
- a bare loader with a MAC of its own, always in its loader;
- the same bus devices on a serial line: a pseudo-terminal linked as --tty (e.g. /dev/ttyUSB0).

    python3 stubs/devsim.py [--tty /dev/ttyUSB0] [--images DIR] [--ip 10.77.0.2]

Both loaders write each image they receive to DIR/<MAC>_<app|ldr>.bin. Run it only inside a
network namespace (stubs/start.sh does): it answers whatever reaches port 65534.
"""
import argparse
import datetime
import json
import os
import random
import select
import signal
import socket
import struct
import sys
import time
import tty

from make_firmware import YEAR, app_info, parse_name

PORT = 65534
BCAST = b"\xff" * 6
HOST_MAC = bytes.fromhex("02004d000001")
BARE_MAC = bytes.fromhex("02004d000002")
M32 = 0xFFFFFFFF

# HostMsgID, ParamID, LdrMsg (HostProtocol3.cs) and TPv3.Message_ID (TPv3.Enums.cs)
NULL_MSG, GET_DATA, SET_DATA, GET_DEV, SET_DEV, GET_HIS, CLR_HIS, CLR_AL, RDR = 0, 1, 2, 6, 7, 8, 9, 10, 11
JMP_LDR, GET_INFO = 0xFE, 0xFF
P = {n: i for i, n in enumerate(
    "Ver MACaddress IPaddress Mask Gateway Mode TxName Nodes HTML_Port UDP_Port HTMLlogin HTMLpass "
    "CmdPass GSM_PhoneNr GSM_RepeatTime GSM_SMS_Lang Daylight DateTime NodeData HisData AddPar "
    "DnsAddr SmtpServer Email RS232 RstTime RawData SnmpData".split())}
SETTINGS = ("Ver MACaddress IPaddress Mask Gateway Mode TxName HTML_Port UDP_Port HTMLlogin HTMLpass CmdPass "
            "GSM_PhoneNr GSM_RepeatTime GSM_SMS_Lang Daylight DateTime AddPar").split()
ADD_PAR = "DnsAddr SmtpServer Email RS232 RstTime SnmpData".split()
MSG_VER, MSG_APP, MSG_APP_END, MSG_SAVE_CONF, MSG_LDR, MSG_LDR_END, MSG_RST = range(7)
CLEAR, SCAN, DATA, VAR_VALUES, SET_DATA_BUS, COMMAND, RESPONSE, ERROR, SET_LAN, VAR_DATA = range(10)
HOST_LAN, BUS_VER = 0x01, 0x81
STATE_TEXT = ("OK", "< min", "> max", "blocked")  # TPv3.ParState

# Per unit: digits after the point, reading running, reading stopped, min, max, scale
UNITS = {"V": (1, 48, 48, 44, 52, 60), "A": (1, 12, 0.3, 0, 18, 25), "°C": (1, 45, 25, 0, 70, 100),
         "W": (0, 250, 0, 50, 300, 600), "dBm": (1, 10, 10, 5, 20, 30)}


def log(*a):
    print(time.strftime("%H:%M:%S"), *a, flush=True)


# ---- TPv3 frames (TPv3.Msg: CRC, then Stuff) ----

def crc(data):
    """crc_ccitt_update from 0xFFFF, as TPv3.Msg.CRC."""
    c = 0xFFFF
    for b in data:
        b ^= c & 0xFF
        b ^= (b << 4) & 0xFF
        c = ((b << 8 | c >> 8) ^ (b >> 4) ^ (b << 3)) & 0xFFFF
    return c


def bus_frame(to, frm, mid, payload):
    body = bytes([BUS_VER, to, frm, mid]) + bytes(payload)
    body += struct.pack("<H", crc(body))
    out = bytearray([0xFE])
    for b in body:
        out += bytes([0xFD, b - 0xFD]) if b >= 0xFD else bytes([b])
    return bytes(out) + b"\xff"


def unstuff(frame):
    """The body between FE and FF with FD escapes undone; None when it is not a frame."""
    if len(frame) < 2 or frame[0] != 0xFE or frame[-1] != 0xFF:
        return None
    out, esc = bytearray(), False
    for b in frame[1:-1]:
        if b > 0xFD:
            return None
        if b == 0xFD:
            esc = True
        else:
            out.append(b + 0xFD if esc else b)
            esc = False
    return bytes(out)


# ---- bus devices ----

class Par:
    """One parameter: limits and switches as Parameter.SetPar reads them, and a reading."""

    def __init__(self, name, unit):
        self.fmt, self.on, self.off, mn, mx, sc = UNITS.get(unit, (0, 100, 0, 0, 200, 255))
        if "reflect" in name.lower():
            self.on, mn, mx = self.on / 30, 0, mx / 12
        k = 10 ** self.fmt
        self.name, self.min, self.max, self.scale = name, round(mn * k), round(mx * k), round(sc * k)
        self.calc, self.switches = 0, 0x03  # min and max alarm on
        self.x, self.alarm, self.count = self.off, 0, 0

    def raw(self):
        return max(0, min(0xFFFF, round(self.x * 10 ** self.fmt)))

    def step(self, running):
        """Moves the reading towards its running or stopped value; True when the alarm changed."""
        target = self.on if running else self.off
        self.x += (target - self.x) * 0.3 + random.uniform(-0.01, 0.01) * target
        v, s = self.raw(), self.switches
        state = 0
        if v < self.min and s & 0x05:
            state = 3 if s & 0x04 else 1
        elif v > self.max and s & 0x0A:
            state = 3 if s & 0x08 else 2
        changed = state != self.alarm
        if state and not self.alarm:
            self.count = min(self.count + 1, 255)
        self.alarm = state
        return changed

    def record(self):
        return struct.pack("<HHHBBBHBB", self.min, self.max, self.scale, self.calc, self.switches, self.fmt,
                           self.raw(), self.alarm, self.count)


class BusDevice:
    def __init__(self, desc, lan, n):
        self.type, self.lan, self.running = desc["Type"], lan, True
        defaults = {"Name": "%s %d" % (desc.get("Description", "Device"), n), "Version": "1.0",
                    "Serial number": "SN%03d%02d" % (self.type, lan)}
        self.attrs = [defaults.get(a[0], "") for a in desc.get("Attributes", [])]
        self.pars = [Par(p[0], p[1]) for p in desc.get("Parameters", [])]
        self.cmds = {c[1]: c[0] for c in desc.get("Command", [])}
        # Group 0: the alarm byte; each further group: one status byte of VarData
        groups = [desc.get("Alarms", [])] + desc.get("Additional Parameters", [])
        self.groups = [[(e[0], 1 << (e[3] >> 5), e[1], e[2]) for e in g] for g in groups]
        self.seen = {}  # each event's value at the last step

    @property
    def name(self):
        return self.attrs[1] if len(self.attrs) > 1 else str(self.type)

    def event(self, name):
        """An event follows the alarms of the parameters sharing its longest word ("Power supply":
        "Supply voltage"); an event without such a parameter is set while stopped ("RF output")."""
        word = max(name.lower().split(), key=len, default="")
        hit = [p for p in self.pars if word in p.name.lower().split()]
        return any(p.alarm for p in hit) if hit else not self.running

    def status(self, g):
        b = 0
        for name, mask, _, _ in self.groups[g]:
            b |= mask if self.event(name) else 0
        return b

    def step(self):
        """One second of the device; the changes of parameter alarms and events, as text."""
        changes = ["%s: %s" % (p.name, STATE_TEXT[p.alarm]) for p in self.pars if p.step(self.running)]
        for name, _, off, on in (e for g in self.groups for e in g):
            now = self.event(name)
            if self.seen.get(name, False) != now:
                changes.append("%s: %s" % (name, on if now else off))
            self.seen[name] = now
        return changes

    def response(self):
        return RESPONSE, bytes([self.type, self.status(0) & 0x7F])

    def data(self):
        """Every Data record: attributes, parameters, external events."""
        recs = [(DATA, bytes([2, 1, i, len(t.encode("cp1251")) + 1]) + t.encode("cp1251"))
                for i, t in enumerate(self.attrs)]
        recs += [(DATA, bytes([2, 2, i]) + p.record()) for i, p in enumerate(self.pars)]
        if len(self.groups) > 1:
            recs.append((DATA, bytes([2, 3, 0, len(self.groups) - 1]) + self.ext_status()))
        return recs

    def ext_status(self):
        return bytes(self.status(g) for g in range(1, len(self.groups)))

    def values(self):
        recs = [(VAR_VALUES, bytes([self.status(0) & 0x7F]) +
                 b"".join(struct.pack("<HBB", p.raw(), p.alarm, p.count) for p in self.pars))]
        if len(self.groups) > 1:
            recs.append((VAR_DATA, bytes([self.status(0) & 0x7F, len(self.groups) - 1]) + self.ext_status()))
        return recs

    def answer(self, mid, d):
        """What the device sends back for one request: a list of (Message_ID, payload)."""
        if mid == CLEAR:
            return [(CLEAR, b"")]
        if mid == DATA:
            return self.data()
        if mid == VAR_VALUES:
            return self.values()
        try:
            if mid == COMMAND:
                cmd = self.cmds.get(d[0], "").lower()
                if cmd.startswith(("start", "stop")):
                    self.running = cmd.startswith("start")
            elif mid == SET_LAN:
                self.lan = d[0]
            elif mid == SET_DATA_BUS and d[0] == 2 and d[1] == 1:
                self.attrs[d[2]] = bytes(d[4:4 + max(d[3] - 1, 0)]).decode("cp1251")
            elif mid == SET_DATA_BUS and d[0] == 2 and d[1] == 2:
                p = self.pars[d[2]]
                p.min, p.max, p.scale, p.calc, p.switches, p.fmt = struct.unpack_from("<HHHBBB", d, 3)
            elif mid != SCAN:
                return []
        except (IndexError, struct.error):
            pass
        return [self.response()]


class Bus:
    """The RS-485 bus: stuffed frames in, the devices' stuffed answers out."""

    def __init__(self, devices):
        self.devices, self.rest = devices, b""

    def frames(self, raw):
        out = b""
        for part in raw.split(b"\xff")[:-1]:
            start = part.rfind(b"\xfe")
            body = unstuff(part[start:] + b"\xff") if start >= 0 else None
            if not body or len(body) < 6 or body[0] != BUS_VER or crc(body[:-2]) != struct.unpack("<H", body[-2:])[0]:
                continue
            to, mid, d = body[1], body[3], body[4:-2]
            for dev in sorted(self.devices, key=lambda x: x.lan):
                if to in (0, dev.lan):
                    out += b"".join(bus_frame(HOST_LAN, dev.lan, m, p) for m, p in dev.answer(mid, d))
        return out

    def serial(self, raw):
        """Bytes from the serial line, which may end inside a frame."""
        raw = self.rest + raw
        cut = raw.rfind(b"\xff") + 1
        self.rest = raw[cut:]
        return self.frames(raw[:cut])


# ---- loaders ----

def ldr_key(k):
    """FormLoader's constructor: its ldrKey from the 8 key bytes of a MSG_VER answer."""
    a, b = k[6], k[7]
    return [(k[0] - ~a) & 255, (k[1] + ~b) & 255, (k[2] - ~b) & 255, (k[3] + ~a) & 255,
            (k[4] + ~a) & 255, (k[5] - ~b) & 255]


def key_words(key, lk):
    """FormLoader.EncodingKey: the 65 key words of the 260-byte key sent at index 1."""
    k = lk[3] << 24 | lk[2] << 16 | lk[5] << 8 | lk[4]
    return [~((w + k) if i % 2 else (w - k)) & M32 for i, w in enumerate(struct.unpack("<65I", key))]


def decode_page(data, index, kw):
    """Undoes FormLoader.EncodingBuff: 256 bytes and CalcSum's 4-byte sum."""
    w = struct.unpack("<65I", data)
    out = []
    for i in range(64):
        k = kw[(index * 4 + i) & 0x3F]
        out.append(~(w[i] + ~k, w[i] - k, w[i] - ~k, w[i] + k)[index % 4] & M32)
    out.append((w[64] + kw[64]) & M32)
    return struct.pack("<65I", *out)


def sum_ok(page):
    """FormLoader.CalcSum: low half = sum - rnd - 1, high half = rnd."""
    s = struct.unpack_from("<I", page, 256)[0]
    return (s + (s >> 16) + 1) & 0xFFFF == sum(page[:256]) & 0xFFFF


class Loader:
    def __init__(self, mac, info, images, on_reset=None):
        self.mac, self.info, self.images, self.on_reset = mac, info, images, on_reset
        self.pages, self.app = {}, None

    def reply(self, msg, index, data):
        return b"\x54\xff" + self.mac + bytes([msg]) + struct.pack("<H", index) + data

    def version(self, index=0):
        return self.reply(MSG_VER, index, self.info + self.mac + b"\xff\xff")

    def handle(self, d):
        mac, msg, index, data = d[2:8], d[8], struct.unpack_from("<H", d, 9)[0], d[11:]
        if mac != self.mac and not (mac == BCAST and msg == MSG_VER):
            return None
        if msg == MSG_VER:
            return self.version(index)
        if msg == MSG_RST:
            log("loader %s: reset" % self.mac.hex())
            if self.on_reset:
                self.on_reset()
            return None
        ok = True
        try:
            if msg in (MSG_APP, MSG_LDR) and index == 0:
                self.pages, self.first = {}, data
            elif msg in (MSG_APP, MSG_LDR) and index == 1:
                self.kw = key_words(data, ldr_key(self.mac + b"\xff\xff"))
                page = decode_page(self.first, 0, self.kw)
                ok = sum_ok(page)
                self.pages[0] = page[:256]
            elif msg in (MSG_APP, MSG_LDR):
                page = decode_page(data, index, self.kw)
                ok = sum_ok(page)
                self.pages[index - 1] = page[:256]
            elif msg in (MSG_APP_END, MSG_LDR_END):
                image = b"".join(self.pages[i] for i in range(len(self.pages)))
                kind = "app" if msg == MSG_APP_END else "ldr"
                path = os.path.join(self.images, "%s_%s.bin" % (self.mac.hex(), kind))
                with open(path, "wb") as f:
                    f.write(image)
                log("loader %s: %s image %s..., %d bytes -> %s" % (self.mac.hex(), kind, image[:8].hex(), len(image), path))
                if kind == "app":
                    self.app = image[:8]
                else:
                    self.info = image[:8]
        except (KeyError, AttributeError, struct.error):
            ok = False
        return self.reply(msg, index, bytes([ok]))


# ---- host controller ----

def rec(name, value):
    return bytes([P[name], len(value)]) + bytes(value)


def records(body):
    i = 0
    while i + 2 <= len(body):
        yield body[i], body[i + 2:i + 2 + body[i + 1]]
        i += 2 + body[i + 1]


class Host:
    def __init__(self, ip, bus, images):
        self.mac, self.bus, self.mode, self.quiet = HOST_MAC, bus, "app", 0
        self.app = app_info(*parse_name("HC2041_0"), year=YEAR - 1)  # a year older than the image
        self.loader = Loader(HOST_MAC, app_info(*parse_name("LD2010_0")), images, self.restart)
        self.clock, self.his = datetime.timedelta(), []
        t = lambda s: s.encode("cp1251")
        self.cfg = {"IPaddress": socket.inet_aton(ip), "Mask": socket.inet_aton("255.255.255.0"),
                    "Gateway": socket.inet_aton("0.0.0.0"), "Mode": b"\0", "TxName": t("Stand-in host"),
                    "HTML_Port": struct.pack("<H", 80), "UDP_Port": struct.pack("<H", PORT),
                    "HTMLlogin": t("admin"), "HTMLpass": t("admin"), "CmdPass": t("1234"),
                    "GSM_PhoneNr": t("+70000000000"), "GSM_RepeatTime": b"\x05", "GSM_SMS_Lang": b"\x01",
                    "Daylight": b"\0", "DnsAddr": socket.inet_aton("10.77.0.1"), "SmtpServer": t("smtp.local"),
                    "Email": t("alarm@local"), "RS232": bytes([3, 3, 0, 0]), "RstTime": bytes([1, 3, 30]),
                    "SnmpData": b"\0"}

    def now(self):
        return datetime.datetime.now() + self.clock

    def value(self, name):
        if name == "Ver":
            return self.app + self.loader.info
        if name == "MACaddress":
            return self.mac
        if name == "DateTime":
            t = self.now()
            return bytes([t.year - 2000, t.month, t.day, t.hour, t.minute, t.second])
        if name == "AddPar":
            return bytes(P[n] for n in ADD_PAR)
        return self.cfg[name]

    def tick(self):
        for dev in self.bus.devices:
            for change in dev.step():
                self.his.append("%s %s(%d): %s" % (self.now().strftime("%Y,%m,%d - %H:%M:%S"), dev.name, dev.lan, change))
        del self.his[:-100]

    def restart(self):
        """MSG_RST in the loader: a short silence, then the host runs the image it received."""
        if self.loader.app:
            self.app, self.loader.app = self.loader.app, None
        self.mode, self.quiet = "app", time.time() + 3
        log("host: restarts running %s" % self.app.hex())

    def take(self, body):
        """setData: the settings as edited."""
        for pid, v in records(body):
            name = next((n for n, i in P.items() if i == pid), None)
            if name == "DateTime":
                try:
                    t = datetime.datetime(2000 + v[0], *v[1:6])
                    self.clock = t - datetime.datetime.now()
                except (ValueError, TypeError, IndexError):
                    pass
            elif name == "MACaddress" and len(v) == 6:
                self.mac = self.loader.mac = v
            elif name in self.cfg:
                self.cfg[name] = v

    def handle(self, d):
        """One datagram to this host; the answer, or None."""
        mid, body = d[8], d[9:]
        nodes = self.bus.devices
        node = lambda i, m, p: rec("NodeData", bytes([i, m]) + p)
        recs = []
        if mid == GET_INFO:
            recs = [rec("Ver", self.value("Ver")), rec("TxName", self.cfg["TxName"])]
        elif mid == GET_DATA:
            recs = [rec(n, self.value(n)) for n in SETTINGS + ADD_PAR] + [rec("RawData", b"\0")]
            recs.append(rec("Nodes", b"".join(bytes([dev.type, dev.lan]) for dev in nodes)))
            recs += [node(i, m, p) for i, dev in enumerate(nodes)
                     for m, p in [dev.response()] + dev.data() + [(CLEAR, b"")]]
        elif mid == GET_DEV:
            recs = [rec("DateTime", self.value("DateTime"))]
            recs += [node(i, m, p) for i, dev in enumerate(nodes) for m, p in dev.values() + [(CLEAR, b"")]]
        elif mid == SET_DEV:
            for pid, v in records(body):
                if pid == P["NodeData"] and len(v) > 2 and v[1] in (COMMAND, SET_DATA_BUS, SET_LAN) and v[0] < len(nodes):
                    recs += [node(v[0], m, p) for m, p in nodes[v[0]].answer(v[1], v[2:])]
        elif mid == SET_DATA:
            self.take(body)
            self.quiet = time.time() + 3
            log("host: new settings, restarting")
        elif mid == GET_HIS:
            recs = [rec("HisData", line.encode("cp1251", "replace")[:255]) for line in self.his]
        elif mid == CLR_HIS:
            self.his.clear()
        elif mid == CLR_AL:
            for dev in nodes:
                for p in dev.pars:
                    p.count = 0
        elif mid == RDR:
            recs = [self.bus.frames(body)]
        elif mid == JMP_LDR:
            k1, k2, k3 = body[0:16], body[16:28], body[28:44]
            if len(body) == 44 and bytes((k1[i] + k3[i] - k2[i]) & 255 for i in range(6)) == self.mac:
                self.mode = "loader"
                log("host: jumps to its loader")
            return None
        elif mid != NULL_MSG:
            return None
        return bytes([d[0], 0x02]) + self.mac + bytes([mid]) + b"".join(recs)


# ---- the wire ----

def answers(d, host, bare):
    """All answers to one datagram from the program."""
    if len(d) < 9:
        return []
    loaders = [bare] + ([host.loader] if host.mode == "loader" else [])
    if d[1] == 0xFF:
        return [a for a in (ldr.handle(d) for ldr in loaders if len(d) >= 11) if a]
    out = []
    mac, mid = d[2:8], d[8]
    if host.mode == "app" and time.time() >= host.quiet and (mac == host.mac or (mac == BCAST and mid == GET_INFO)):
        out.append(host.handle(d))
    if mac == BCAST and mid == GET_INFO:
        out += [ldr.version() for ldr in loaders]  # a loader answers discovery too
    return [a for a in out if a]


def open_tty(link):
    """A pseudo-terminal whose other end is linked as link; the slave stays open here."""
    master, slave = os.openpty()
    tty.setraw(slave)
    if os.path.islink(link):
        os.unlink(link)
    os.symlink(os.ttyname(slave), link)
    return master, slave


def main():
    here = os.path.dirname(os.path.abspath(__file__))
    ap = argparse.ArgumentParser(description="Device stand-in for DeviceManager")
    ap.add_argument("--devices", default=os.path.join(here, "..", "src", "DeviceManager", "Resources", "devices.json"))
    ap.add_argument("--tty", help="link the serial line here, e.g. /dev/ttyUSB0")
    ap.add_argument("--images", default="/tmp/devsim-images", help="folder for received images")
    ap.add_argument("--ip", default="10.77.0.2", help="the host's IPaddress record")
    a = ap.parse_args()

    with open(a.devices, encoding="utf-8-sig") as f:
        descs = [x for x in json.load(f) if isinstance(x.get("Type"), int)]
    descs.sort(key=lambda x: x["Type"] not in (79, 80))  # one of type 79 or 80 first
    bus = Bus([BusDevice(x, 2 + n, n + 1) for n, x in enumerate(descs[:3])])
    os.makedirs(a.images, exist_ok=True)
    host = Host(a.ip, bus, a.images)
    bare = Loader(BARE_MAC, app_info(*parse_name("LD2020_0")), a.images)

    sock = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
    sock.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    sock.bind(("", PORT))
    master = open_tty(a.tty)[0] if a.tty else None
    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
    log("host %s, loader %s, bus %s, tty %s" % (host.mac.hex(), bare.mac.hex(),
        ["%d@%d" % (dev.type, dev.lan) for dev in bus.devices], a.tty))
    tick = time.time()
    try:
        while True:
            ready = select.select([sock] + ([master] if master else []), [], [], 0.2)[0]
            if sock in ready:
                d, (ip, _) = sock.recvfrom(65535)
                for ans in answers(d, host, bare):
                    sock.sendto(ans, (ip, PORT))
            if master in ready:
                os.write(master, bus.serial(os.read(master, 4096)))
            if time.time() >= tick:
                host.tick()
                tick += 1
    finally:
        if a.tty and os.path.islink(a.tty):
            os.unlink(a.tty)


if __name__ == "__main__":
    main()
