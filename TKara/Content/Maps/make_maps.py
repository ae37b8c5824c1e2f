#!/usr/bin/env python3
"""Writes the campaign mission-dot maps p0_map.data .. p6_map.data next to this script.

Format (CampaignPlanetScreen.LoadMapFile, .NET BinaryReader, little-endian):
  Int32 dot count; per dot: String name (7-bit length prefix + UTF-8; "start" or a
  CampaignMap.name of that planet in GameSettings.cs), Single x, Single y (map units, the map
  being 600 x 1400), Int32 line-dot count, then per line dot Single x, Single y, Int16 line type
  (0 = bezier, 1 = line). Here every dot has no line dots: straight lines from dot to dot.
The dots run from the start dot at the bottom upwards, one per map in CampaignMapList order.
"""
import os
import struct

PLANETS = [
    ["collectstars1", "collectstars9", "collectstars10", "collectstars2", "collectstars11", "collectstars3", "collectstars12", "collectstars4",
     "collectstars13", "collectstars14", "collectstars5", "collectstars6", "collectstars15", "collectstars16", "collectstars7", "collectstars_final"],
    ["cover1", "cover9", "cover10", "cover2", "cover3", "cover4", "cover11", "cover12",
     "cover13", "cover5", "cover14", "cover6", "cover7", "cover15", "cover16", "cover_final"],
    ["collectcolor1", "collectcolor9", "collectcolor2", "collectcolor10", "collectcolor3", "collectcolor11", "collectcolor4", "collectcolor12",
     "collectcolor5", "collectcolor13", "collectcolor6", "collectcolor14", "collectcolor15", "collectcolor7", "collectcolor16", "collectcolor_final"],
    ["collectscore%d" % i for i in range(1, 16)] + ["collectscore_final"],
    ["markedexplosion1", "markedexplosion2", "markedexplosion3", "markedexplosion9", "markedexplosion4", "markedexplosion5", "markedexplosion10", "markedexplosion11",
     "markedexplosion12", "markedexplosion13", "markedexplosion6", "markedexplosion7", "markedexplosion14", "markedexplosion15", "markedexplosion16", "markedexplosion_final"],
    ["removelocks1", "removelocks9", "removelocks10", "removelocks11", "removelocks12", "removelocks2", "removelocks3", "removelocks13",
     "removelocks4", "removelocks14", "removelocks15", "removelocks5", "removelocks6", "removelocks16", "removelocks7", "removelocks_final"],
    ["inplace1", "inplace2", "inplace9", "inplace10", "inplace3", "inplace4", "inplace11", "inplace5",
     "inplace12", "inplace6", "inplace7", "inplace13", "inplace14", "inplace15", "inplace16", "inplace_final"],
]


def dotnet_string(s):
    data = s.encode("utf-8")
    assert len(data) < 128
    return bytes([len(data)]) + data


for index, maps in enumerate(PLANETS):
    names = ["start"] + maps
    out = struct.pack("<i", len(names))
    for k, name in enumerate(names):
        x = 150.0 if k % 2 else 450.0
        y = 1330.0 - k * 78.0
        out += dotnet_string(name) + struct.pack("<ffi", x, y, 0)
    with open(os.path.join(os.path.dirname(os.path.abspath(__file__)), "p%d_map.data" % index), "wb") as f:
        f.write(out)
