#!/usr/bin/python3
"""Stand-in for a Modbus device (the PLC is not rebuilt): a pymodbus server, from Debian's
python3-pymodbus, with coils, discrete inputs, holding and input registers, 0-based addresses.

Usage:  /usr/bin/python3 stubs/modbus_device.py tcp PORT           (listens on 127.0.0.1:PORT)
        /usr/bin/python3 stubs/modbus_device.py rtu SERIAL_PATH [BAUD]
Discrete input N and input register N start at N + 1, so read-only areas have values to read.
"""
import sys

from pymodbus.datastore import ModbusSequentialDataBlock, ModbusServerContext, ModbusSlaveContext
from pymodbus.server import StartSerialServer, StartTcpServer
from pymodbus.transaction import ModbusRtuFramer

SIZE = 10000


def make_context():
    store = ModbusSlaveContext(
        co=ModbusSequentialDataBlock(0, [0] * SIZE),
        di=ModbusSequentialDataBlock(0, [(i + 1) % 2 for i in range(SIZE)]),
        hr=ModbusSequentialDataBlock(0, [0] * SIZE),
        ir=ModbusSequentialDataBlock(0, [(i + 1) & 0xFFFF for i in range(SIZE)]),
        zero_mode=True,
    )
    return ModbusServerContext(slaves=store, single=True)


def main():
    if len(sys.argv) < 3 or sys.argv[1] not in ("tcp", "rtu"):
        print(__doc__, file=sys.stderr)
        sys.exit(2)
    if sys.argv[1] == "tcp":
        StartTcpServer(context=make_context(), address=("127.0.0.1", int(sys.argv[2])))
    else:
        baud = int(sys.argv[3]) if len(sys.argv) > 3 else 9600
        StartSerialServer(context=make_context(), framer=ModbusRtuFramer, port=sys.argv[2],
                          baudrate=baud, bytesize=8, parity="N", stopbits=1, timeout=1)


if __name__ == "__main__":
    main()
