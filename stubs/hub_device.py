#!/usr/bin/env python3
"""Stand-in for the USB hub on this machine, which has no such device.

It plays the hub on a pseudo-terminal linked at --port (a name that Mono's
SerialPort.GetPortNames() lists), prints that path, then prints each frame that
it receives as hex, one a line, and answers as src/MainForm.cs expects. With
--reply-delay it sends each answer in two halves that many seconds apart, as a
slow link does.
"""
import argparse
import os
import signal
import sys
import time
import tty


def checksum(data):
    total = sum(data)
    return total % 255 if total > 255 else total


def frame(body):
    return bytes(body + [checksum(body)])


def main():
    parser = argparse.ArgumentParser(description=__doc__)
    parser.add_argument('--port', default='/dev/ttyUSB0')
    parser.add_argument('--voltage', type=float, default=12)
    parser.add_argument('--lens-temp', type=float, default=25)
    parser.add_argument('--temp', type=float, default=20)
    parser.add_argument('--humidity', type=float, default=50)
    parser.add_argument('--current', type=float, default=1)
    parser.add_argument('--reply-delay', type=float, default=0)
    args = parser.parse_args()

    # Hundredths, with the offsets that MainForm takes off again.
    sensors = {
        0x03: args.voltage,
        0x04: args.lens_temp + 255.5,
        0x05: args.temp + 255.5,
        0x06: args.humidity + 254,
        0x07: args.current,
    }
    # Outputs 0..6 are the switches, 7..9 ADJ OUT, PWM1 and PWM2.
    outputs = [0] * 10

    master, slave = os.openpty()
    tty.setraw(slave)
    if os.path.lexists(args.port):
        os.remove(args.port)
    os.symlink(os.ttyname(slave), args.port)
    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
    print(args.port, flush=True)

    buffer = b''
    try:
        while True:
            buffer += os.read(master, 64)
            while len(buffer) >= 6:
                if buffer[0] != 0x24:
                    buffer = buffer[1:]
                    continue
                request, buffer = buffer[:6], buffer[6:]
                text = request.hex(' ').upper()
                if checksum(request[:5]) != request[5]:
                    print('bad', text, flush=True)
                    continue
                print(text, flush=True)
                command, index, value = request[2], request[3], request[4]
                reply = b''
                if command == 0x01 and index < len(outputs):
                    outputs[index] = value
                elif command == 0x08:
                    reply = frame([0x24, 0x0E, 0x08] + outputs)
                elif command in sensors:
                    raw = int(round(sensors[command] * 100))
                    reply = frame([0x24, 0x08, command] + list(raw.to_bytes(4, 'big', signed=True)))
                if reply and args.reply_delay:
                    os.write(master, reply[:len(reply) // 2])
                    time.sleep(args.reply_delay)
                    reply = reply[len(reply) // 2:]
                os.write(master, reply)
    except KeyboardInterrupt:
        pass
    finally:
        os.remove(args.port)


if __name__ == '__main__':
    main()
