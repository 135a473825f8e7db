#!/usr/bin/env python3
"""Stand-in for the serial RFID reader, a device we cannot have.

It answers the reader's framed protocol (frames as ReaderTools.FormatCommand builds them: 0x02,
length, command bytes, payload, CRC, XOR checksum, 0x03) on a pseudo-terminal whose other end is
linked where SerialPort.GetPortNames() lists it (default /dev/ttyUSB0). Replies carry the result
code at byte 3 and their data where ReaderTools.GetResponseData reads it, and end with 0x03.

It holds one chip from chip.json: serial, 16 words of 16 bytes with lock flags, 960 measurement
blocks with the pointers, and a field strength. Writes change the chip; locked words refuse them.
Lines on standard input change the reader's field: "place <chip>", "remove", "field <0|1|3>".
"""
import argparse, json, os, sys, threading, tty
from datetime import datetime

COMMANDS = {  # command bytes and CRC start, as ReaderTools.GetCommand and GetCrcStartPos give them
    'SPI_WRITE_WITH_RF_RESET': (b'\xF2\x08\x31\xCB\x80\x02', 0),
    'STATUS_EM': (b'\xFD', None),
    'INVENTORY': (b'\x88\x60\x26\x01\x00', 2),
    'STAY_QUIET': (b'\x85\x22\x02', 1),
    'RESET_TO_READY': (b'\x88\x18\x02\x26', 2),
    'READ_SINGLE_WORD': (b'\x88\x98\x02\x20', 2),
    'WRITE_SINGLE_WORD': (b'\x90\x18\x00\x21\x02\x21', 4),
    'LOCK_SINGLE_WORD': (b'\x90\x18\x00\x21\x02\x22', 4),
    'GET_STATUS': (b'\x88\x58\x02\xA0\x38', 2),
    'READ_MEASURE_DATA': (b'\x88\x98\x02\xA1\x38', 2),
    'FLUSH_MEASURE_DATA': (b'\x90\x18\x00\x11\x02\xA2\x38', 4),
    'CHARGE_ACTIVATION_ACTIVATE': (b'\x88\x18\x42\xA3\x38', 2),
    'CHARGE_ACTIVATION_DEACTIVATE': (b'\x88\x18\x02\xA3\x38', 2),
    'SOFT_RESET': (b'\x90\x18\x00\x21\x02\xDE\x38', 4),
    'HARD_RESET': (b'\x88\x18\x02\xDF\x38', 2),
}
OK, BAD_CRC, UNKNOWN_CMD, WRITE_REFUSED, NO_TAG, READ_FAILED = 0x00, 0x07, 0x08, 0x0E, 0x12, 0x31
BLOCKS = 960


def crc(data):
    """Reflected CRC-16, polynomial 0x8408, start 0xFFFF, inverted; low byte first."""
    value = 0xFFFF
    for byte in data:
        value ^= byte
        for _ in range(8):
            value = (value >> 1) ^ 0x8408 if value & 1 else value >> 1
    value = ~value & 0xFFFF
    return bytes([value & 0xFF, value >> 8])


def checksum(data):
    value = 0
    for byte in data:
        value ^= byte
    return value


def ticks(text):
    """A date as .NET ticks, the way the client writes dates to the chip."""
    return int((datetime.fromisoformat(text) - datetime(1, 1, 1)).total_seconds()) * 10 ** 7


def signed(value, bits):
    return value & ((1 << bits) - 1)


class Chip:
    """Words: 2 calibration, 3 first pointer (bits 0-9) and activation (bit 16), 5 OEM,
    6 activation date, 7 technician, 8 category, 9 test date, 10-12 dentists. A word is read as
    one little-endian number; dates are ticks in the first 8 bytes, ids are Guid bytes."""

    def __init__(self, data):
        self.serial = data['serial']
        self.field = data.get('field', 3)
        self.mismatch = data.get('mismatch', False)
        self.damaged = set(data.get('damaged', []))
        self.damaged_words = set(data.get('damagedWords', []))
        self.words = [bytearray(16) for _ in range(16)]
        self.locked = set(data.get('locked', []))
        cal = data['calibration']
        self.cal = cal
        fields = [cal['temperatureOffset'], round(cal['temperatureIncrease'] * 100),
                  round(cal['temperatureVoltageCompensation'] * 100), cal['voltageOffset'],
                  round(cal['voltageIncrease'] * 100)]
        self.words[2][:10] = b''.join(signed(f, 16).to_bytes(2, 'little') for f in fields)
        word3 = data.get('firstPointer', 0) | (1 << 16 if data.get('activated') else 0)
        self.words[3][:] = word3.to_bytes(16, 'little')
        for number, key in ((5, 'oem'), (7, 'technician'), (8, 'category')):
            if data.get(key):
                self.words[number][:] = guid_bytes(data[key])
        for number, key in ((6, 'activationDate'), (9, 'testDate')):
            if data.get(key):
                self.words[number][:8] = ticks(data[key]).to_bytes(8, 'little')
        for number, dentist in enumerate(data.get('dentists', []), 10):
            self.words[number][:] = guid_bytes(dentist)
        self.blocks = [bytes(16)] * BLOCKS
        for index, block in enumerate(data.get('blocks', [])):
            self.blocks[index] = self.encode(block)
        self.written = len(data.get('blocks', []))

    def encode(self, block):
        """Ten 12-bit temperatures from bit 0 up, the voltage in the top byte (bits 120-127)."""
        cal, voltage = self.cal, block['voltage']
        number = signed(round(voltage * cal['voltageIncrease'] + cal['voltageOffset']), 8) << 120
        for k, temperature in enumerate(block['temperatures']):
            uncompensated = temperature - (voltage - 2.5) * cal['temperatureVoltageCompensation'] / cal['temperatureIncrease']
            raw = round(uncompensated * cal['temperatureIncrease'] + cal['temperatureOffset'])
            number |= signed(raw, 12) << (12 * k)
        return number.to_bytes(16, 'little')

    def status(self):
        """Bits 0-9 lower pointer, byte 3 pointer flags, bits 32-41 upper pointer, byte 7 bits
        7-6 field level."""
        lower = int.from_bytes(self.words[3][:2], 'little') & 0x3FF
        flags = (self.written > 0) | self.mismatch << 1 | (self.written > BLOCKS) << 2
        upper = self.written % BLOCKS
        return lower.to_bytes(2, 'little') + bytes([0, flags]) + upper.to_bytes(2, 'little') + bytes([0, self.field << 6])


def guid_bytes(text):
    import uuid
    return uuid.UUID(text).bytes_le


class Reader:
    def __init__(self, profiles, chip_name):
        self.profiles = profiles
        self.chip = Chip(profiles[chip_name]) if chip_name else None
        self.lock = threading.Lock()

    def answer(self, frame):
        """frame: 0x02, length, raw (command, payload, CRC), checksum, 0x03."""
        raw = frame[2:-2]
        name = next((n for n, (cmd, _) in COMMANDS.items() if raw.startswith(cmd)), None)
        if name is None:
            return reply(raw[:1], UNKNOWN_CMD)
        command, crc_start = COMMANDS[name]
        if checksum(frame[1:-2]) != frame[-2] or (crc_start is not None and crc(raw[crc_start:-2]) != raw[-2:]):
            return reply(command[:1], BAD_CRC)
        payload = raw[len(command):-2] if crc_start is not None else raw[len(command):]
        with self.lock:
            return reply(command[:1], *self.execute(name, payload))

    def execute(self, name, payload):
        chip = self.chip
        if name in ('STATUS_EM', 'SPI_WRITE_WITH_RF_RESET', 'STAY_QUIET', 'RESET_TO_READY', 'HARD_RESET'):
            return OK, b''
        if chip is None:
            return NO_TAG, b''
        if name == 'INVENTORY':
            return OK, b'\x00\x00' + bytes(reversed(bytes.fromhex(chip.serial.replace('-', ''))))
        if name == 'READ_SINGLE_WORD':
            if payload[0] in chip.damaged_words:
                return READ_FAILED, b''
            return OK, b'\x00' + bytes(chip.words[payload[0]])
        if name == 'WRITE_SINGLE_WORD':
            if payload[0] in chip.locked:
                return WRITE_REFUSED, b''
            chip.words[payload[0]][:] = payload[1:17]
            return OK, b''
        if name == 'LOCK_SINGLE_WORD':
            chip.locked.add(payload[0])
            return OK, b''
        if name == 'GET_STATUS':
            return OK, b'\x00' + chip.status()
        if name == 'READ_MEASURE_DATA':
            index = int.from_bytes(payload[:2], 'little') % BLOCKS
            if index in chip.damaged:
                return READ_FAILED, b''
            return OK, b'\x00' + chip.blocks[index]
        if name == 'FLUSH_MEASURE_DATA':
            chip.mismatch = False  # the flush brings the chip's pointer bookkeeping in line again
        return OK, b''

    def control(self, line):
        words = line.split()
        with self.lock:
            if words[:1] == ['place']:
                self.chip = Chip(self.profiles[words[1]])
            elif words[:1] == ['remove']:
                self.chip = None
            elif words[:1] == ['field'] and self.chip:
                self.chip.field = int(words[1])


def reply(command, result, data=b''):
    raw = command + bytes([result]) + data
    length = bytes([len(raw) + 2])
    return b'\x02' + length + raw + bytes([checksum(length + raw)]) + b'\x03'


def serve(master, reader):
    buffer = b''
    while True:
        try:
            buffer += os.read(master, 1024)
        except OSError:  # nobody has the port open
            threading.Event().wait(0.05)
            continue
        while buffer:
            start = buffer.find(b'\x02')
            if start < 0 or len(buffer) < start + 2:
                buffer = buffer[max(start, 0):] if start >= 0 else b''
                break
            end = start + buffer[start + 1] + 2
            if len(buffer) < end:
                buffer = buffer[start:]
                break
            os.write(master, reader.answer(buffer[start:end]))
            buffer = buffer[end:]


def main():
    here = os.path.dirname(os.path.abspath(__file__))
    parser = argparse.ArgumentParser(description='RFID reader stand-in')
    parser.add_argument('--link', default='/dev/ttyUSB0', help='path where the port is linked')
    parser.add_argument('--data', default=os.path.join(here, 'chip.json'), help='chip data file')
    parser.add_argument('--chip', help='chip on the reader at start (default: the data file\'s "chip"; "none": no chip)')
    args = parser.parse_args()
    with open(args.data, encoding='utf-8') as file:
        data = json.load(file)
    chip_name = args.chip if args.chip is not None else data.get('chip')
    reader = Reader(data['chips'], None if chip_name == 'none' else chip_name)
    master, slave = os.openpty()
    tty.setraw(slave)
    if os.path.lexists(args.link):
        os.remove(args.link)
    os.symlink(os.ttyname(slave), args.link)
    threading.Thread(target=serve, args=(master, reader), daemon=True).start()
    print('reader stand-in on ' + args.link, flush=True)
    for line in sys.stdin:
        reader.control(line)
    threading.Event().wait()


if __name__ == '__main__':
    main()
