#!/usr/bin/env python3
"""Stand-in for the real firmware images: writes the placeholder images FormMain.appArray reads
(src/DeviceManager/Resources/<name>.bin), in the container format Loader.BtpHeader decodes.

    python3 stubs/make_firmware.py [output folder]

The device stand-in imports this file (YEAR, app_info, parse_name).

Container (the inverse of Loader.BtpHeader and its Decode):
    [key: 128 bytes]
    [header, encoded with key offset 0: length n (4 bytes LE), AppInfo (8), ConfAddr (4), ConfLen (4)]
    [payload, encoded with key offset 2 for a loader ("LD"), 1 otherwise]
AppInfo (Loader.AppInfo): host type (2 ASCII), CPU, version, type version, language,
then 2 bytes LE: day of year (bits 0-8) | (year - 2000) << 9.
A name gives the AppInfo: host type, CPU digit, version (2 digits), type version, "_", language;
LD2010_0 = "LD", AT91SAM7X (2), version 1, type 0, language 0 (Default);
CP20510_1 = "CP", AT91SAM7X, version 5, type 10, language 1 (English).
The payload is PAYLOAD_LEN bytes: its own AppInfo, then zeros; ConfAddr is where FormLoader
writes the MAC (application) or the loader key (loader), CONF_LEN bytes.
"""
import hashlib
import os
import struct
import sys

NAMES = [
    "LD2010_0", "LD2020_0", "HC2041_0", "MD2011_0",
    "CP2041_1", "CP2041_2", "CP2042_1", "CP2042_2", "CP2043_1", "CP2043_2",
    "CP2045_1", "CP2045_2", "CP2047_1", "CP2047_2", "CP2048_1", "CP2048_2",
    "CP2057_1", "CP2057_2", "CP2059_1", "CP2052_1", "CP2052_2", "CP20510_1",
]
KEY_LEN = 128
DAY, YEAR = 60, 24  # build date of every placeholder: day 60 of 2024
CONF_ADDR, CONF_LEN = 16, 6
PAYLOAD_LEN = 32


def app_info(host, cpu, ver, type_ver, lang, day=DAY, year=YEAR):
    """The 8 bytes Loader.AppInfo reads."""
    return host.encode("ascii") + bytes([cpu, ver, type_ver, lang]) + struct.pack("<H", day | year << 9)


def parse_name(name):
    """'CP20510_1' -> ('CP', 2, 5, 10, 1)."""
    head, lang = name.split("_")
    return head[:2], int(head[2]), int(head[3:5]), int(head[5:]), int(lang)


def encode(data, key, key_offset):
    """Inverse of Loader.BtpHeader.Decode, same key walk."""
    out = bytearray(data)
    ik = key[key_offset] & (len(key) - 1)
    j = ik + 1
    for i in range(len(out)):
        if j >= len(key):
            j = 0
        k = key[j]
        out[i] = (out[i] + (-k, -k - 1, k + 1, k)[i % 4]) & 0xFF
        if ik == j:
            ik = 0 if ik + 1 >= len(key) else ik + 1
            j += 1
        j += 1
    return bytes(out)


def container(info, conf_addr, payload, key):
    header = info + struct.pack("<II", conf_addr, CONF_LEN)
    header = struct.pack("<i", len(header)) + header
    return key + encode(header, key, 0) + encode(payload, key, 2 if info[:2] == b"LD" else 1)


def image(name):
    info = app_info(*parse_name(name))
    key = b"".join(hashlib.sha256(("%s%d" % (name, i)).encode()).digest() for i in range(4))
    return container(info, CONF_ADDR, info + bytes(PAYLOAD_LEN - len(info)), key)


def main():
    here = os.path.dirname(os.path.abspath(__file__))
    out = sys.argv[1] if len(sys.argv) > 1 else os.path.join(here, "..", "src", "DeviceManager", "Resources")
    for name in NAMES:
        with open(os.path.join(out, name + ".bin"), "wb") as f:
            f.write(image(name))


if __name__ == "__main__":
    main()
