// Stand-in, not the real library: the maker's serial-port library and the D07 controller on its line
// cannot be had here, and Mono's SerialPort cannot open a pseudo-terminal. This one plays both. An open
// agent keeps the controller's registers in memory for the life of the process: a write stores the
// value bytes under (command, index), a read returns them (four zero bytes for a register never written).
// A closed agent gets no answer and throws TimeoutException.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SerialPortsUtils.Exceptions
{
    public class ReadErrorDataException : Exception
    {
        public ReadErrorDataException(string message) : base(message) {
        }
    }
}

namespace SerialPortsUtils.BaseSerialPortAgent
{
    public class SerialPortStatus
    {
        public bool IsConniction { get; internal set; }
    }

    public class SerialPortSetting
    {
        public string PortName { get; set; }

        /// <summary>
        /// Milliseconds to wait for an answer.
        /// </summary>
        public int ReadTimeOut { get; set; } = 1000;
    }

    public class SerialPortAgent
    {
        private static readonly Dictionary<int, byte[]> Registers = new Dictionary<int, byte[]>();

        public SerialPortStatus Status { get; } = new SerialPortStatus();

        public SerialPortSetting Setting { get; } = new SerialPortSetting();

        public void Open() {
            Status.IsConniction = true;
        }

        public void Close() {
            Status.IsConniction = false;
        }

        /// <summary>
        /// Sends { command, index } (a read) or { command, index, value bytes } (a write) and returns
        /// the register's value bytes.
        /// </summary>
        public byte[] SendAndRead(byte[] data) {
            if (Status.IsConniction == false)
                throw new TimeoutException("No answer on " + Setting.PortName + " within " + Setting.ReadTimeOut + " ms");

            int register = data[0] << 8 | data[1];
            lock (Registers) {
                if (data.Length > 2)
                    Registers[register] = data.Skip(2).ToArray();

                byte[] value;
                return Registers.TryGetValue(register, out value) ? value : new byte[4];
            }
        }
    }
}
