// Stand-in for a Quarevik device, for the tests: it answers on the far end of a serial line from
// its own state (normal or boot mode, firmware version and date, the records it was programmed
// with), speaking the protocol that CaldeNex.Model.Quarevik uses. It is not the device.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using System.Text;
using System.Threading;

namespace CaldeNex.Stubs
{
    public class QuarevikStandIn : IDisposable
    {
        private readonly SerialPort _port;
        private readonly Thread _thread;
        private readonly string _version;
        private readonly string _date;
        private readonly List<string> _records = new List<string>();
        private volatile bool _bootMode;
        private volatile bool _running = true;

        /// <summary>
        /// Starts the device on portName, in boot mode or in normal mode with the given firmware
        /// version and date (dd/mm/yy).
        /// </summary>
        public QuarevikStandIn(string portName, bool bootMode, string version, string date)
        {
            _bootMode = bootMode;
            _version = version;
            _date = date;
            _port = new SerialPort(portName);
            _port.ReadTimeout = 100;
            _port.Open();
            _port.DiscardInBuffer();
            _thread = new Thread(run);
            _thread.IsBackground = true;
            _thread.Start();
        }

        public bool BootMode
        {
            get { return _bootMode; }
        }

        /// <summary>
        /// The Intel HEX records accepted since the last erase, without their line ends.
        /// </summary>
        public List<string> Records
        {
            get
            {
                lock (_records)
                {
                    return new List<string>(_records);
                }
            }
        }

        public void Dispose()
        {
            _running = false;
            _thread.Join();
            _port.Close();
        }

        private void run()
        {
            bool echoed = false;
            bool programming = false;
            StringBuilder record = new StringBuilder();

            while (_running)
            {
                int rx;
                try
                {
                    rx = _port.ReadByte();
                }
                catch (TimeoutException)
                {
                    continue;
                }

                if (!_bootMode)
                {
                    // Normal mode: "v" is echoed, and the line feed after it asks for the version.
                    if (rx == 'v')
                    {
                        send("v");
                        echoed = true;
                    }
                    else if (rx == '\n' && echoed)
                    {
                        send("\r\nQuarevik\r\nFirmware " + _version + " " + _date + "\r\n>");
                        echoed = false;
                    }
                }
                else if (programming && record.Length > 0)
                {
                    record.Append((char)rx);
                    if (rx == '\n')
                    {
                        string line = record.ToString().TrimEnd('\r', '\n');
                        record.Clear();
                        if (isValidRecord(line))
                        {
                            lock (_records)
                            {
                                _records.Add(line);
                            }
                            send("*");
                        }
                        else
                        {
                            send("ERROR\n");
                        }
                    }
                }
                else if (rx == 0x12)
                {
                    send("Reset ...");
                    programming = false;
                    _bootMode = false;
                }
                else if (programming)
                {
                    if (rx == 0x03)
                    {
                        programming = false;
                    }
                    else
                    {
                        record.Append((char)rx);
                    }
                }
                else if (rx == 'v')
                {
                    send(".");
                }
                else if (rx == 0x0C)
                {
                    lock (_records)
                    {
                        _records.Clear();
                    }
                    send("Erase ...");
                    send("\rProgram ...\r\n");
                    programming = true;
                }
            }
        }

        /// <summary>
        /// A record is ":" and hex digit pairs: count, address (two), type, count data bytes and a
        /// checksum that brings the sum of all of them to zero.
        /// </summary>
        private static bool isValidRecord(string line)
        {
            if (line.Length < 11 || line[0] != ':' || line.Length % 2 != 1)
            {
                return false;
            }

            int sum = 0;
            byte[] bytes = new byte[(line.Length - 1) / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                if (!byte.TryParse(line.Substring(1 + 2 * i, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out bytes[i]))
                {
                    return false;
                }
                sum += bytes[i];
            }

            return bytes.Length == bytes[0] + 5 && (sum & 0xFF) == 0;
        }

        private void send(string text)
        {
            byte[] data = Encoding.ASCII.GetBytes(text);
            _port.Write(data, 0, data.Length);
        }
    }
}
