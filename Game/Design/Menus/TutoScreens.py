#!/usr/bin/env python3
# Writes Game/Data/Menus/Swf/Tuto/TutoScreens.swf, the tutorial screens that
# Menus/Templates/Tuto/TutoScreens.ui shows: an uncompressed SWF file on the 1080x1920 stage at 30
# frames per second whose root timeline has one frame per page, each showing its page, a blank
# sprite (no art; a page without a "hitzone" child turns on a tap anywhere). It also writes the
# beat cues' result effects, Menus/Swf/BeatFX/<Tap|Hold|Swipe>ResultFX.swf: the root timeline shows
# one sprite (BeatActionControl.FXClip) with one blank frame per result label. Run it (python3,
# standard library only) after changing them, and commit the files.

import os
import struct

PAGES = 3
WIDTH, HEIGHT = 1080, 1920
FPS = 30


def rect(x_max, y_max):
    # The stage's rectangle in twips: 5 bits of field width, then x min, x max, y min, y max.
    bits = max(x_max, y_max).bit_length() + 1
    value = bits
    for field in (0, x_max, 0, y_max):
        value = value << bits | field
    count = 5 + 4 * bits
    padding = -count % 8
    return (value << padding).to_bytes((count + padding) // 8, "big")


def tag(code, payload=b""):
    return struct.pack("<H", code << 6 | len(payload)) + payload


def write(path, frames, tags):
    body = rect(WIDTH * 20, HEIGHT * 20) + struct.pack("<HH", FPS << 8, frames) + tags + tag(0)
    with open(os.path.join(os.path.dirname(os.path.abspath(__file__)), "..", "..", "Data", path), "wb") as f:
        f.write(b"FWS" + bytes([10]) + struct.pack("<I", 8 + len(body)) + body)


SHOW_FRAME, PLACE_OBJECT2, REMOVE_OBJECT2, DEFINE_SPRITE, FRAME_LABEL = 1, 26, 28, 39, 43
body = b""
for page in range(1, PAGES + 1):
    body += tag(DEFINE_SPRITE, struct.pack("<HH", page, 1) + tag(SHOW_FRAME) + tag(0))
for page in range(1, PAGES + 1):
    if page > 1:
        body += tag(REMOVE_OBJECT2, struct.pack("<H", 1))
    body += tag(PLACE_OBJECT2, struct.pack("<BHH", 0x02, 1, page)) + tag(SHOW_FRAME)
write("Menus/Swf/Tuto/TutoScreens.swf", PAGES, body)

labels = b"".join(tag(FRAME_LABEL, name + b"\0") + tag(SHOW_FRAME) for name in (b"miss", b"good", b"great", b"perfect"))
for cue in ("Tap", "Hold", "Swipe"):
    write("Menus/Swf/BeatFX/%sResultFX.swf" % cue, 1, tag(DEFINE_SPRITE, struct.pack("<HH", 1, 4) + labels + tag(0))
          + tag(PLACE_OBJECT2, struct.pack("<BHH", 0x02, 1, 1)) + tag(SHOW_FRAME))
