#!/usr/bin/env python3
"""Stand-in for the TORRADOR8x8 board, an 8x8 LED matrix on a serial port, for machines without one.

It opens a pseudo terminal, links its slave end at the path given (default /dev/ttyUSB0) and serves
frames as the board would: STX, LENGTH HIGH, LENGTH LOW, OPCODE, PARA..., CHKSUM HIGH, CHKSUM LOW,
every 0x02 or 0x10 after the STX sent as 0x10 and the byte with bit 7 set, the CRC16 (0x8005, start
0xFFFF) over the bytes as they travel. A good frame is answered with a frame of the same opcode and
printed, SetAllLedsCommand (0x44) as a picture of the LEDs; a bad one gets no answer. The answer
carries the parameters back. Given milliseconds after the path, it comes in two pieces that far apart,
as from a slow board.
"""
import os
import pty
import select
import signal
import sys
import time
import tty

STX = 0x02
ENQ = 0x10
SET_ALL_LEDS = 0x44


def crc16(data):
    crc = 0xFFFF
    for value in data:
        for _ in range(8):
            crc = ((crc << 1) ^ 0x8005 if (crc >> 8 ^ value) & 0x80 else crc << 1) & 0xFFFF
            value <<= 1
    return crc


def escape(data):
    return b''.join(bytes((ENQ, b | 0x80)) if b in (STX, ENQ) else bytes((b,)) for b in data)


def frame(opcode, para=b''):
    wire = bytes((STX,)) + escape((len(para) + 1).to_bytes(2, 'big') + bytes((opcode,)) + para)
    return wire + escape(crc16(wire).to_bytes(2, 'big'))


def split_frame(raw):
    """Unescapes the frame at the start of raw; returns its values, where its checksum starts and
    where it ends, or None while the length it gives has not arrived."""
    values, starts, i = [], [], 1
    while i < len(raw) and raw[i] != STX:
        starts.append(i)
        if raw[i] == ENQ:
            if i + 1 == len(raw):
                return None
            values.append(raw[i + 1] & 0x7F)
            i += 2
        else:
            values.append(raw[i])
            i += 1
        if len(values) >= 2 and len(values) == (values[0] << 8 | values[1]) + 4:
            return values, starts[-2], i
    return None


def handle(master, values, raw, pause):
    opcode, para = values[2], bytes(values[3:-2])
    if crc16(raw) != values[-2] << 8 | values[-1]:
        print('Rahmen verworfen: Prüfsumme falsch')
        return
    answer = frame(opcode, para)
    os.write(master, answer[:3])
    time.sleep(pause)
    os.write(master, answer[3:])
    print(f'Befehl 0x{opcode:02X}, Parameter: {para.hex(" ")}')
    if opcode == SET_ALL_LEDS and len(para) == 8:
        for row in range(8):
            print(''.join('#' if para[column] >> row & 1 else '.' for column in range(8)))


def serve(master, pause):
    raw = b''
    while True:
        if not select.select([master], [], [], 0.3)[0]:
            if raw:
                print('Rahmen verworfen: kürzer als seine Länge')
                raw = b''
            continue
        raw += os.read(master, 1024)
        while raw:
            if raw[0] != STX:
                raw = raw[1:]
                continue
            parsed = split_frame(raw)
            if parsed is None:
                if STX not in raw[1:]:
                    break
                print('Rahmen verworfen: kürzer als seine Länge')
                raw = raw[raw.index(STX, 1):]
                continue
            values, checksum_start, end = parsed
            if values[0] << 8 | values[1] == 0:
                print('Rahmen verworfen: Länge 0')
            else:
                handle(master, values, raw[:checksum_start], pause)
            raw = raw[end:]


def main():
    path = sys.argv[1] if len(sys.argv) > 1 else '/dev/ttyUSB0'
    pause = int(sys.argv[2]) / 1000 if len(sys.argv) > 2 else 0
    sys.stdout.reconfigure(line_buffering=True)
    master, slave = pty.openpty()
    # The slave stays open here too, so reading the master never fails while no program has it.
    tty.setraw(slave)
    if os.path.islink(path):
        os.remove(path)
    os.symlink(os.ttyname(slave), path)
    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
    print(f'TORRADOR8x8-Stand-in bereit an {path}')
    try:
        serve(master, pause)
    except KeyboardInterrupt:
        pass
    finally:
        os.remove(path)


if __name__ == '__main__':
    main()
