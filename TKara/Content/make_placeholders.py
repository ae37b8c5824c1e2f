#!/usr/bin/env python3
"""Writes the blank placeholder assets of TKara/Content as MonoGame XNB files.

Usage (from anywhere):  python3 make_placeholders.py [--force] [--fonts]
  Writes every asset listed below that is missing (all of them with --force), next to this
  script. To add an asset, add a line to TEXTURES (name relative to Content, no extension,
  '/' separators, width, height) or to SOUNDS, then rerun.
  --fonts rebuilds the two SpriteFonts (Fonts/*.xnb) from FONTS with the dotnet-mgcb tool 3.8.3
  (`dotnet tool install -g dotnet-mgcb --version 3.8.3`) and the DejaVu fonts
  (`apt-get install -y fonts-dejavu-core`); without it the committed font XNBs are left alone.

Textures are a plain colour (picked from the asset name, or given), in SurfaceFormat.Color.
Sounds are 0.1 s of silence (PCM, mono, 22050 Hz, 16 bit). The Song is an XNB that points at
a silent .ogg beside it; the .ogg is made with sox (`sox -n -r 44100 -c 2 x.ogg trim 0 1`)
when it is missing. Every XNB is LZ4-compressed (XNB flag 0x40), as the mgcb tool does, so
large plain textures stay small on disk.
"""
import hashlib
import os
import shutil
import struct
import subprocess
import sys
import tempfile

ROOT = os.path.dirname(os.path.abspath(__file__))

TEXTURE2D_READER = ("Microsoft.Xna.Framework.Content.Texture2DReader, Microsoft.Xna.Framework.Graphics, "
                    "Version=4.0.0.0, Culture=neutral, PublicKeyToken=842cf8be1de50553")
SOUNDEFFECT_READER = "Microsoft.Xna.Framework.Content.SoundEffectReader"
SONG_READER = "Microsoft.Xna.Framework.Content.SongReader"
INT32_READER = "Microsoft.Xna.Framework.Content.Int32Reader"

# (asset name, width, height[, (r, g, b, a) premultiplied])
TEXTURES = [
    # Achievement images (AchievementManager)
    ("Textures/Achievements/achievement_neutral", 96, 96),
    ("Textures/Achievements/Puzzled", 96, 96),
    ("Textures/Achievements/MorePuzzled", 96, 96),
    ("Textures/Achievements/JustEnough", 96, 96),
    ("Textures/Achievements/MoreIsMore", 96, 96),
    ("Textures/Achievements/Crosser", 96, 96),
    ("Textures/Achievements/Survivor", 96, 96),
    ("Textures/Achievements/Squared", 96, 96),
    ("Textures/Achievements/GoldDiggerDirect", 96, 96),
    ("Textures/Achievements/GoldDiggerLimited", 96, 96),
    ("Textures/Achievements/GoldDiggerTime", 96, 96),
    ("Textures/Achievements/IChallangeYou", 96, 96),
    ("Textures/Achievements/Challenger", 96, 96),
    # Menu and screen pictures (Textures/Menu/...)
    ("Textures/Menu/loading", 64, 64),
    ("Textures/Menu/Minetix_Logo", 512, 128),
    ("Textures/Menu/Minetix_Logo_Mirror", 512, 128),
    ("Textures/Menu/Black_fade", 16, 64, (0, 0, 0, 128)),
    ("Textures/Menu/logo", 512, 256),
    ("Textures/Menu/menuMode_NormBtn", 300, 80),
    ("Textures/Menu/messageNewBlock", 600, 400),
    ("Textures/Menu/messageHelp", 600, 700),
    ("Textures/Menu/gridscreen_border_leftright", 24, 600),
    ("Textures/Menu/gridscreen_border_topbot", 700, 24),
    ("Textures/Menu/gridscreen_backanim", 64, 64),
    ("Textures/Menu/gridscreen_icoretry", 96, 96),
    ("Textures/Menu/gridscreen_icomenu", 96, 96),
    ("Textures/Menu/gridscreen_icoplay", 96, 96),
    ("Textures/Menu/gridscreen_icocontinue", 96, 96),
    ("Textures/Menu/gridscreen_leveltank_L1", 128, 128),
    ("Textures/Menu/gridscreen_leveltank_L2", 128, 128),
    ("Textures/Menu/gridscreen_leveltank_L3", 128, 128),
    ("Textures/Menu/turn_cloud_greenman", 128, 128),
    ("Textures/Menu/turn_cloud_redman", 128, 128),
    ("Textures/Menu/turn_cloud_scoreplate", 256, 96),
    ("Textures/Menu/turn_effect_beam", 64, 256),
    ("Textures/Menu/turn_menuitem_battlesword", 128, 128),
    ("Textures/Menu/turn_ico_crown", 64, 64),
    ("Textures/Menu/helpimg_color", 256, 256),
    ("Textures/Menu/helpimg_color2", 256, 256),
    ("Textures/Menu/helpimg_star", 256, 256),
    ("Textures/Menu/helpimg_fill", 256, 256),
    ("Textures/Menu/helpimg_inplace", 256, 256),
    ("Textures/Menu/helpimg_markedexplosion", 256, 256),
    ("Textures/Menu/helpimg_lock", 256, 256),
    ("Textures/Menu/menubuy_ppspace", 300, 300),
    ("Textures/Menu/menubuy_p4", 300, 300),
    ("Textures/Menu/menubuy_p5", 300, 300),
    ("Textures/Menu/menubuy_p6", 300, 300),
    # Pattern pictures (Textures/Effects/...), help button (Textures/Ingame/...)
    ("Textures/Effects/patterncross", 128, 128),
    ("Textures/Effects/patternsquare", 128, 128),
    ("Textures/Effects/patternbomb", 128, 128),
    ("Textures/Effects/patternheart", 128, 128),
    ("Textures/Effects/patternskull", 128, 128),
    ("Textures/Effects/patternflash", 128, 128),
    ("Textures/Ingame/patternBtn", 96, 96),
    # NrFont digit strips: 13 tiles (0-9 : %) of tileWidth x tileHeight, side by side.
    ("Textures/Fonts/font_digitnumbers", 13 * 26, 38),
    ("Textures/Fonts/Score_UI", 13 * 17, 25),
    ("Textures/Fonts/Score", 13 * 52, 90),
    # Material atlases (Textures\Tiles\<name>), loaded by the renderer stand-in's Material.
    # The menu atlases' icons and buttons whose names give no size get the whole texture: the
    # size of a touch button.
    ("Textures/Tiles/MenuTiles", 64, 64),
    ("Textures/Tiles/MenuTiles_low", 64, 64),
    ("Textures/Tiles/GameTiles", 256, 256),
    ("Textures/Tiles/GameTiles_low", 256, 256),
    ("Textures/Tiles/MenuBattle", 64, 64),
    ("Textures/Tiles/menu_campaign_tiles", 256, 256),
    ("Textures/Tiles/MenuPuzzleTiles", 256, 256),
    ("Textures/Tiles/GreenField", 256, 256),
    ("Textures/Tiles/GreenField_low", 256, 256),
    ("Textures/Tiles/redplanet", 256, 256),
    ("Textures/Tiles/redplanet_low", 256, 256),
    ("Textures/Tiles/redsand", 256, 256),
    ("Textures/Tiles/redsand_low", 256, 256),
    ("Textures/Tiles/puprhedge", 256, 256),
    ("Textures/Tiles/puprhedge_low", 256, 256),
    ("Textures/Tiles/turkoz", 256, 256),
    ("Textures/Tiles/turkoz_low", 256, 256),
    ("Textures/Tiles/YellowFlowers", 256, 256),
    ("Textures/Tiles/YellowFlowers_low", 256, 256),
    ("Textures/Tiles/greenswamp", 256, 256),
    ("Textures/Tiles/greenswamp_low", 256, 256),
    # Puzzle pictures go here too: ("Textures/Tiles/<Puzzle.TextureName>", w, h).
    # Picture puzzles (Content/Puzzles): 8 x 9 tiles of 88 x 86 (GameSettings.tileSize).
    *[("Textures/Tiles/picture%d" % i, 704, 774) for i in range(1, 11)],
    *[("Textures/Tiles/packpicture%d" % i, 704, 774) for i in range(1, 3)],
]

# One silent SoundEffect per SoundName (src/TKara/Enums.cs), loaded as Audio/SFX/<name>.
SOUNDS = [
    "Player_Hit", "combo_multiplier", "game_over", "get_match", "grab_tile", "level_complete",
    "lockedBlockDestroyed", "pattern_2S", "pattern_4S", "pattern_BlockBomb", "pattern_BlockPlus",
    "pattern_BlockSquare", "rocket_explode", "scroll", "slip_tile", "time_count_beep",
]
SOUND_FOLDER = "Audio/SFX"

# SpriteFonts: (asset name, font family installed on the machine, size, style); characters
# 32-126, 160-255, '\u2026' and '\u25a1' (GameSettings.ToDrawableString uses both), '?' for others.
FONTS = [
    ("Fonts/calibri18", "DejaVu Sans", 18, "Regular"),
    ("Fonts/TwCenMTCondensed50_FF", "DejaVu Sans Condensed", 50, "Bold"),
]
SPRITEFONT = """<?xml version="1.0" encoding="utf-8"?>
<XnaContent xmlns:Graphics="Microsoft.Xna.Framework.Content.Pipeline.Graphics">
  <Asset Type="Graphics:FontDescription">
    <FontName>{family}</FontName>
    <Size>{size}</Size>
    <Spacing>0</Spacing>
    <UseKerning>true</UseKerning>
    <Style>{style}</Style>
    <DefaultCharacter>?</DefaultCharacter>
    <CharacterRegions>
      <CharacterRegion><Start>&#32;</Start><End>&#126;</End></CharacterRegion>
      <CharacterRegion><Start>&#160;</Start><End>&#255;</End></CharacterRegion>
      <CharacterRegion><Start>&#8230;</Start><End>&#8230;</End></CharacterRegion>
      <CharacterRegion><Start>&#9633;</Start><End>&#9633;</End></CharacterRegion>
    </CharacterRegions>
  </Asset>
</XnaContent>
"""

# Songs: (asset name, duration in ms); the .ogg of the same name sits beside the XNB.
SONGS = [
    ("Audio/Ambience/ambience_jungle_planet", 1000),
]


def write_7bit(value):
    out = bytearray()
    while value >= 0x80:
        out.append((value & 0x7F) | 0x80)
        value >>= 7
    out.append(value)
    return bytes(out)


def xnb_string(s):
    data = s.encode("utf-8")
    return write_7bit(len(data)) + data


def lz4_block(src):
    """Greedy LZ4 block compressor (raw block, no frame), as MonoGame's Lz4DecoderStream reads."""
    n = len(src)
    out = bytearray()

    def emit(literals, offset=None, match_len=None):
        ll = len(literals)
        ml = None if match_len is None else match_len - 4
        out.append((min(ll, 15) << 4) | (0 if ml is None else min(ml, 15)))
        if ll >= 15:
            rest = ll - 15
            while rest >= 255:
                out.append(255)
                rest -= 255
            out.append(rest)
        out.extend(literals)
        if offset is not None:
            out.extend(struct.pack("<H", offset))
            if ml >= 15:
                rest = ml - 15
                while rest >= 255:
                    out.append(255)
                    rest -= 255
                out.append(rest)

    table = {}
    anchor = 0
    i = 0
    mflimit = n - 12   # a match may not start in the last 12 bytes
    matchlimit = n - 5  # the last 5 bytes are always literals
    while i < mflimit:
        key = src[i:i + 4]
        ref = table.get(key)
        table[key] = i
        if ref is not None and i - ref <= 0xFFFF:
            m = 4
            while i + m < matchlimit and src[ref + m] == src[i + m]:
                m += 1
            emit(src[anchor:i], i - ref, m)
            i += m
            anchor = i
        else:
            i += 1
    emit(src[anchor:])
    return bytes(out)


def xnb(readers, shared_count, body):
    """An XNB file for DesktopGL ('d'), version 5, LZ4-compressed."""
    payload = write_7bit(len(readers))
    for name in readers:
        payload += xnb_string(name) + struct.pack("<i", 0)
    payload += write_7bit(shared_count) + body
    compressed = lz4_block(payload)
    size = 10 + 4 + len(compressed)
    return b"XNBd" + bytes([5, 0x40]) + struct.pack("<I", size) + struct.pack("<I", len(payload)) + compressed


def colour_for(name):
    h = hashlib.md5(name.encode("utf-8")).digest()
    return (64 + h[0] % 160, 64 + h[1] % 160, 64 + h[2] % 160, 255)


def texture_xnb(width, height, rgba):
    data = bytes(rgba) * (width * height)
    body = write_7bit(1) + struct.pack("<iIII", 0, width, height, 1) + struct.pack("<I", len(data)) + data
    return xnb([TEXTURE2D_READER], 0, body)


def sound_xnb(seconds=0.1, rate=22050):
    samples = int(rate * seconds)
    fmt = struct.pack("<HHIIHHH", 1, 1, rate, rate * 2, 2, 16, 0)
    data = b"\0" * (samples * 2)
    body = (write_7bit(1) + struct.pack("<I", len(fmt)) + fmt + struct.pack("<I", len(data)) + data
            + struct.pack("<iii", 0, samples, int(seconds * 1000)))
    return xnb([SOUNDEFFECT_READER], 0, body)


def song_xnb(ogg_name, duration_ms):
    body = write_7bit(1) + xnb_string(ogg_name) + write_7bit(2) + struct.pack("<i", duration_ms)
    return xnb([SONG_READER, INT32_READER], 0, body)


def write(asset, data, force):
    path = os.path.join(ROOT, *asset.split("/")) + ".xnb"
    if os.path.exists(path) and not force:
        return False
    os.makedirs(os.path.dirname(path), exist_ok=True)
    with open(path, "wb") as f:
        f.write(data)
    return True


def build_fonts():
    """Builds FONTS with mgcb (a global tool, else `dotnet mgcb` from a tool manifest found from
    the current folder) in a temporary folder and copies the XNBs here."""
    with tempfile.TemporaryDirectory() as tmp:
        lines = ["/outputDir:" + os.path.join(tmp, "bin"), "/intermediateDir:" + os.path.join(tmp, "obj"), "/platform:DesktopGL", "/profile:Reach",
                 "/compress:True", "/importer:FontDescriptionImporter",
                 "/processor:FontDescriptionProcessor", "/processorParam:PremultiplyAlpha=True",
                 "/processorParam:TextureFormat=Color"]
        for name, family, size, style in FONTS:
            src = os.path.basename(name) + ".spritefont"
            with open(os.path.join(tmp, src), "w", encoding="utf-8") as f:
                f.write(SPRITEFONT.format(family=family, size=size, style=style))
            lines.append("/build:%s;%s.spritefont" % (os.path.join(tmp, src), name))
        with open(os.path.join(tmp, "fonts.mgcb"), "w") as f:
            f.write("\n".join(lines) + "\n")
        cmd = ["mgcb"] if shutil.which("mgcb") else ["dotnet", "mgcb"]
        subprocess.check_call(cmd + ["/@:" + os.path.join(tmp, "fonts.mgcb")])
        for name, _, _, _ in FONTS:
            dest = os.path.join(ROOT, *name.split("/")) + ".xnb"
            os.makedirs(os.path.dirname(dest), exist_ok=True)
            shutil.copyfile(os.path.join(tmp, "bin", *name.split("/")) + ".xnb", dest)
            print("built " + dest)


def main():
    force = "--force" in sys.argv[1:]
    if "--fonts" in sys.argv[1:]:
        build_fonts()
    made = 0
    for entry in TEXTURES:
        name, w, h = entry[:3]
        rgba = entry[3] if len(entry) > 3 else colour_for(name)
        made += write(name, texture_xnb(w, h, rgba), force)
    sound = sound_xnb()
    for name in SOUNDS:
        made += write(SOUND_FOLDER + "/" + name, sound, force)
    for name, duration in SONGS:
        ogg = os.path.join(ROOT, *name.split("/")) + ".ogg"
        if not os.path.exists(ogg):
            if shutil.which("sox") is None:
                print("missing %s and no sox to make it (apt-get install sox libsox-fmt-base)" % ogg)
            else:
                os.makedirs(os.path.dirname(ogg), exist_ok=True)
                subprocess.check_call(["sox", "-n", "-r", "44100", "-c", "2", ogg, "trim", "0", "%g" % (duration / 1000.0)])
        made += write(name, song_xnb(os.path.basename(ogg), duration), force)
    print("wrote %d XNB files under %s" % (made, ROOT))


if __name__ == "__main__":
    main()
