#!/usr/bin/env python3
# Writes Game/Data/Music/Song1.mid, the short battle song that the MusicList rows name, as a
# standard MIDI file (format 1, 480 ticks per beat, 128 BPM). Run it (python3, standard library only)
# after changing the song, and commit both files.
#
# The channels are those of the Channels sheet (Design/Gameplay.xlsx):
#   1 Animation: one note per dance move; velocity = move id, note number > 0 = mirrored,
#     off velocity = move variation.
#   2 Difficulty_Easy: one note per beat action; the choreography of the move gives its gesture
#     (move beats 1 = tap, 2 = hold, 4 = swipe). The note on the first move's own start (beat 0)
#     has no beat before it and makes no action.
#   3 Switching: one note per switch of dancer.
# Three turns of 8 beats (player, bot, player), the bot's move mirrored, two switches.

import os
import struct

TICKS = 480
BPM = 128


def var_int(value):
    out = [value & 0x7F]
    value >>= 7
    while value:
        out.insert(0, (value & 0x7F) | 0x80)
        value >>= 7
    return bytes(out)


def track(events):
    """events: (tick, bytes) pairs; written in time order with an end of track."""
    data = b""
    last = 0
    for tick, message in sorted(events, key=lambda x: x[0]):
        data += var_int(tick - last) + message
        last = tick
    data += var_int(0) + b"\xff\x2f\x00"
    return b"MTrk" + struct.pack(">I", len(data)) + data


def note(channel, beat, length, number, velocity, off_velocity=64):
    on = int(beat * TICKS)
    off = on + int(length * TICKS)
    return [(on, bytes([0x90 | (channel - 1), number, velocity])),
            (off, bytes([0x80 | (channel - 1), number, off_velocity]))]


tempo = [(0, b"\xff\x51\x03" + (60000000 // BPM).to_bytes(3, "big"))]
animation, easy, switching = [], [], []
for turn, start in enumerate((2, 10, 18)):
    mirrored = turn == 1
    animation += note(1, start, 8, 1 if mirrored else 0, 1, 1)
    for beat in (1, 2, 4):
        easy += note(2, start + beat, 0.25, 60, 100)
    if turn < 2:
        switching += note(3, start + 5, 0.25, 60, 100)
easy += note(2, 2, 0.25, 60, 100)

OUTPUT = os.path.join(os.path.dirname(os.path.abspath(__file__)), "..", "..", "Data", "Music", "Song1.mid")
with open(OUTPUT, "wb") as f:
    f.write(b"MThd" + struct.pack(">IHHH", 6, 1, 4, TICKS))
    for events in (tempo, animation, easy, switching):
        f.write(track(events))
