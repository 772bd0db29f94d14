/*
 * Talks to a USB serial device identified by a fixed vendor and product ID, through UsbSerialPort.
 * Static helpers find candidate ports by matching those IDs in the USB enumeration registry and
 * intersecting the result with the serial ports present. They then probe a port with a one-shot
 * open, query and dispose to learn its state or firmware version. An instance holds one port for a
 * boot session: the program command, data records, and a reset or abort. Each instance method
 * needs Open to have succeeded, and every operation catches its own exceptions, logs them to the
 * console and reports failure as false or NotConnected.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using CaldeNex.Communication;

namespace CaldeNex.Model
{
    public class Quarevik : IDisposable
    {
        /// <summary>
        /// Result of CheckStatus: InUse when opening fails with an access or invalid-operation
        /// error, BootMode or NormalMode depending on the reply to the probe, and NotConnected
        /// otherwise.
        /// </summary>
        public enum States
        {
            NotConnected = 0,
            InUse        = 1,
            BootMode     = 2,
            NormalMode   = 3
        };
        
        /// <summary>
        /// Matched case-insensitively against USB registry key names in GetInstalledPortNames.
        /// </summary>
        private static readonly string vid = "1C74";
        private static readonly string pid = "00C8";

        private UsbSerialPort _usbSerialPort;
        private string _portName;

        /// <summary>
        /// The port is created here but not opened. Both timeouts are 500 ms, which also bounds
        /// each single byte read in the reply loops.
        /// </summary>
        public Quarevik(string portName)
        {
            _portName = portName;
            _usbSerialPort = new UsbSerialPort(_portName);
            _usbSerialPort.ReadTimeout = 500;
            _usbSerialPort.WriteTimeout = 500;
        }

        /// <summary>
        /// Opens only when the name is among the currently connected device ports, so an absent or
        /// foreign port returns false without an open attempt. Open errors also give false.
        /// </summary>
        public bool Open()
        {
            bool result = false;

            try
            {
                if( Quarevik.GetConnectedPortNames().Contains(_portName) )
                {
                    _usbSerialPort.Open();
                    result = _usbSerialPort.IsOpen;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception: " + ex.Message);
            }

            return result;
        }

        public void Close()
        {
            _usbSerialPort.Close();
        }

        public void Dispose()
        {
            _usbSerialPort.Dispose();
        }

        /// <summary>
        /// Sends 'v' and, only if 'v' is echoed, the newline, then reads up to '&gt;'. The result
        /// is true only when the first byte back is 0x2E. An echoed 'v' ends the loop at '&gt;', so
        /// that path always gives false.
        /// </summary>
        public bool CheckBootloaderMode()
        {
            bool result = false;

            try
            {
                if (_usbSerialPort.IsOpen)
                {
                    byte[] message = {0x76, 0x0A}; // "v\n"
                    string answer = string.Empty;

                    _usbSerialPort.Write(message, 0, 1);

                    byte rx = (byte)_usbSerialPort.ReadByte();

                    if (rx == 0x76)
                    {
                        _usbSerialPort.Write(message, 1, 1);

                        do
                        {
                            rx = (byte)_usbSerialPort.ReadByte();
                            answer += (char)rx;
                        }
                        while (rx != 0x3e); // ">"
                    }

                    if (rx == 0x2e)
                    {
                        result = true;        
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception: " + ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Same exchange as CheckBootloaderMode, but true when the last byte read is '&gt;'. That
        /// happens when the echo path completes, or when the first reply is itself '&gt;'.
        /// </summary>
        public bool CheckNormalMode()
        {
            bool result = false;

            try
            {
                if (_usbSerialPort.IsOpen)
                {
                    byte[] message = { 0x76, 0x0A }; // "v\n"
                    string answer = string.Empty;

                    _usbSerialPort.Write(message, 0, 1);

                    byte rx = (byte)_usbSerialPort.ReadByte();

                    if (rx == 0x76)
                    {
                        _usbSerialPort.Write(message, 1, 1);

                        do
                        {
                            rx = (byte)_usbSerialPort.ReadByte();
                            answer += (char)rx;
                        }
                        while (rx != 0x3e); // ">"
                    }

                    if (rx == 0x3e) //">"
                    {
                        result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception: " + ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Waits for "Erase ..." under the normal 500 ms per-byte timeout, then for "\rProgram
        /// ...\r\n" while allowing up to 10 s between bytes.
        /// </summary>
        public bool SendBootProgramCommand()
        {
            bool result = false;

            try
            {
                if (_usbSerialPort.IsOpen)
                {
                    byte[] message = { 0x0C };
                    string answer = string.Empty;

                    // Stale bytes would otherwise be matched against the expected markers.
                    _usbSerialPort.DiscardInBuffer();
                    _usbSerialPort.Write(message, 0, 1);

                    do
                    {
                        byte rx = (byte)_usbSerialPort.ReadByte();
                        answer += (char)rx;
                    }
                    while (!answer.Contains("Erase ..."));

                    _usbSerialPort.ReadTimeout = 10000;

                    do
                    {
                        byte rx = (byte)_usbSerialPort.ReadByte();
                        answer += (char)rx;
                    }
                    while (!answer.Contains("\rProgram ...\r\n"));

                    _usbSerialPort.ReadTimeout = 500;
                    result = true;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception: " + ex.Message);
                // The timeout is restored on the exception path too, so later calls wait 500 ms
                // per byte again.
                _usbSerialPort.ReadTimeout = 500;
            }

            return result;
        }

        /// <summary>
        /// Writes count bytes of record starting at index, then reads the reply until one of three
        /// ends: 0x2A (accepted, true), 0x2E (false), or a newline once "ERROR" has been seen
        /// (false). A newline before any "ERROR" keeps the loop reading.
        /// </summary>
        public bool SendBootDataRecord(byte[] record, int index, int count)
        {
            bool result = false;

            try
            {
                if (_usbSerialPort.IsOpen)
                {
                    string answer = string.Empty;

                    _usbSerialPort.DiscardInBuffer();
                    _usbSerialPort.Write(record, index, count);

                    byte rx;
                    do
                    {
                        rx = (byte)_usbSerialPort.ReadByte();
                        answer += (char)rx;
                    }
                    while (rx != 0x2A && rx != 0x2E && (rx != 0x0A || !answer.Contains("ERROR")));

                    if (rx == 0x2A)
                    {
                        result = true;
                    }

                    // Leftover reply bytes are dropped so the next record's reply is read from a
                    // clean buffer.
                    _usbSerialPort.DiscardInBuffer();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception: " + ex.Message);
            }

            return result;
        }

        /// <summary>
        /// After "Reset ..." the device re-enumerates, so the port is reopened up to 4 times, 3 s
        /// apart, for at most about 12 s. An attempt whose Open throws is followed by the next one.
        /// </summary>
        public bool SendBootResetCommand()
        {
            bool result = false;

            try
            {
                if (_usbSerialPort.IsOpen)
                {
                    byte[] message = { 0x12 };
                    string answer = string.Empty;

                    _usbSerialPort.DiscardInBuffer();
                    _usbSerialPort.Write(message, 0, 1);

                    do
                    {
                        byte rx = (byte)_usbSerialPort.ReadByte();
                        answer += (char)rx;
                    }
                    while (!answer.Contains("Reset ..."));

                    // Only the last attempt's IsOpen counts; if all four attempts fail, false is
                    // returned and the port stays closed.
                    for (int i = 0; i < 4; i++)
                    {
                        _usbSerialPort.Close();
                        System.Threading.Thread.Sleep(3000);
                        try
                        {
                            _usbSerialPort.Open();
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("Exception: " + ex.Message);
                        }
                        result = _usbSerialPort.IsOpen;

                        if (result)
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception: " + ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Returns true as soon as the single byte is written; no reply is read.
        /// </summary>
        public bool SendBootAbortCommand()
        {
            bool result = false;

            try
            {
                if (_usbSerialPort.IsOpen)
                {
                    byte[] message = { 0x03 };
                    string answer = string.Empty;

                    _usbSerialPort.DiscardInBuffer();
                    _usbSerialPort.Write(message, 0, 1);

                    result = true;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception: " + ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Probes a port with a throwaway port object, using the same 'v' exchange as the instance
        /// checks. A first reply of 0x2E gives BootMode, a last byte of '&gt;' gives NormalMode,
        /// and any other byte leaves NotConnected.
        /// </summary>
        public static States CheckStatus(string portName)
        {
            States result = States.NotConnected;

            byte[] message = { 0x76, 0x0A }; // "v\n"
            string answer = string.Empty;

            var usbSerialPort = new UsbSerialPort(portName);

            usbSerialPort.ReadTimeout = 500;
            usbSerialPort.WriteTimeout = 500;

            try
            {
                usbSerialPort.Open();
                if (usbSerialPort.IsOpen)
                {
                    usbSerialPort.Write(message, 0, 1);

                    byte rx = (byte)usbSerialPort.ReadByte();

                    if (rx == 0x76)
                    {
                        usbSerialPort.Write(message, 1, 1);

                        do
                        {
                            rx = (byte)usbSerialPort.ReadByte();
                            answer += (char)rx;
                        } 
                        while (rx != 0x3e);
                        
                        Console.WriteLine(answer);
                    }

                    if (rx == 0x2e)
                    {
                        result = States.BootMode;
                    }

                    if (rx == 0x3e)
                    {
                        result = States.NormalMode;
                    }
                }
            }
            catch (UnauthorizedAccessException ua)
            {
                Console.WriteLine("Exception: " + ua.Message);
                result = States.InUse;
            }
            catch (InvalidOperationException io)
            {
                Console.WriteLine("Exception: " + io.Message);
                result = States.InUse;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception: " + ex.Message);
            }
            finally
            {
                // The probe port is disposed on every path, including after an exception.
                usbSerialPort.Dispose();
            }

            return result;
        }

        /// <summary>
        /// Always assigns firmwareInfo. It gets a placeholder on failure, a bootloader entry with
        /// version 00.00.00 and no date when the first reply is '.', or the decoded reply text when
        /// the exchange ends in '&gt;'.
        /// </summary>
        public static bool ReadInfo(string portName, out FirmwareInfo firmwareInfo)
        {
            bool result = false;

            firmwareInfo = new FirmwareInfo();
            byte[] message = { 0x76, 0x0A }; // "v\n"
            string answer = string.Empty;

            UsbSerialPort usbSerialPort = new UsbSerialPort(portName);

            usbSerialPort.ReadTimeout = 500;
            usbSerialPort.WriteTimeout = 500;

            try
            {
                usbSerialPort.Open();
                if (usbSerialPort.IsOpen)
                {
                    usbSerialPort.Write(message, 0, 1);

                    byte rx = (byte)usbSerialPort.ReadByte();

                    if (rx == 0x76)
                    {
                        usbSerialPort.Write(message, 1, 1);

                        do
                        {
                            rx = (byte)usbSerialPort.ReadByte();
                            answer += (char)rx;
                        }
                        while (rx != 0x3e);

                        Console.WriteLine(answer);
                    }

                    if (rx == 0x2e) // "."
                    {
                        firmwareInfo = new FirmwareInfo("Quarevik Bootloader", "00.00.00", new DateTime(), portName);
                        result = true;
                    }
                    else if (rx == 0x3e) // ">"
                    {
                        result = decodeVersion(answer, out firmwareInfo, portName);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception: " + ex.Message);
            }
            finally
            {
                usbSerialPort.Dispose();
            }

            return result;
        }

        /// <summary>
        /// Walks each device key under the USB enumeration key whose name matches the VID/PID
        /// pattern, where '.' matches any separator. It collects the PortName value from each
        /// instance's "Device Parameters" subkey and skips instances without that subkey. Nothing
        /// here checks that the device is present; GetConnectedPortNames filters the list against
        /// the live ports.
        /// </summary>
        public static List<string> GetInstalledPortNames()
        {
            string pattern = string.Format("^VID_{0}.PID_{1}", Quarevik.vid, Quarevik.pid);
            Regex regex = new Regex(pattern, RegexOptions.IgnoreCase);

            List<string> result = new List<string>();
            
            RegistryKey localMachine = Registry.LocalMachine;
            RegistryKey USB = localMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum\USB");

            foreach (string deviceKeyName in USB.GetSubKeyNames())
            {
                if (regex.Match(deviceKeyName).Success)
                {
                    RegistryKey deviceKey = USB.OpenSubKey(deviceKeyName);
                    foreach (string instanceKeyName in deviceKey.GetSubKeyNames())
                    {
                        RegistryKey instanceKey = deviceKey.OpenSubKey(instanceKeyName);
                        RegistryKey deviceParamKey = instanceKey.OpenSubKey("Device Parameters");
                        if (null != deviceParamKey)
                        {
                            result.Add((string)deviceParamKey.GetValue("PortName"));
                            deviceParamKey.Close();
                        }
                        instanceKey.Close();
                    }
                    deviceKey.Close();
                }
            }
            USB.Close();

            return result;
        }

        /// <summary>
        /// Keeps the ports reported by SerialPort.GetPortNames that also appear in the registry
        /// list, in GetPortNames order. The live enumeration is skipped when the registry list is
        /// empty.
        /// </summary>
        public static List<string> GetConnectedPortNames()
        {
            List<string> installedPortNames = Quarevik.GetInstalledPortNames();

            List<string> result = new List<string>();

            if (installedPortNames.Count > 0 )
            {
                string[] portNames = SerialPort.GetPortNames();

                foreach (string portName in portNames)
                {
                    if (installedPortNames.Contains(portName))
                    {
                        result.Add(portName);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Splits the reply on spaces and line breaks and takes the two tokens after the last
        /// "Firmware" that still has two tokens after it. For example, "Firmware 1.02.03 5/3/21"
        /// gives version "1.02.03" and date text "5/3/21", read as day 5, month 3, year 21.
        /// </summary>
        private static bool decodeVersion(string answer, out FirmwareInfo firmwareInfo, string portName)
        {
            firmwareInfo = new FirmwareInfo();

            if (string.IsNullOrEmpty(answer))
            {
                return false;
            }

            char[] delimiterChars = { ' ', '\r', '\n' };
            string[] parts = answer.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);

            string version = null;
            string asDate = null;

            for( int i=0; i < parts.Length; i++)
            {
                if (parts[i] == "Firmware" && i+2 < parts.Length)
                {
                    version = parts[i + 1];
                    asDate = parts[i + 2];
                }
            }

            if (string.IsNullOrEmpty(version) || string.IsNullOrEmpty(asDate))
            {
                return false;
            }

            // A single-digit major part is padded, so "1.02.03" becomes "01.02.03"; any other bad
            // length is left for IsValidVersion to reject.
            if (version.Length == 7)
            {
                version = "0" + version;
            }

            if (!FirmwareInfo.IsValidVersion(version))
            {
                return false;
            }

            delimiterChars = new char [] { '/' };
            parts = asDate.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);

            if (parts.Length != 3)
            {
                return false;
            }

            int day, month, year;

            if (!int.TryParse(parts[0], out day))
            {
                return false;
            }

            if (!int.TryParse(parts[1], out month))
            {
                return false;
            }

            if (!int.TryParse(parts[2], out year))
            {
                return false;
            }

            // Two-digit years are read as 2000 plus the value, so 21 becomes 2021.
            if (year < 100)
            {
                year += 2000;
            }

            // DateTime throws on impossible dates such as month 13 or 31 April; that is caught and
            // returned as false with the placeholder info.
            try
            {
                DateTime releaseDate = new DateTime(year, month, day);
                firmwareInfo = new FirmwareInfo("Quarevik", version, releaseDate, portName);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception: " + ex.Message);
                return false;
            }

            return true;
        }
    }
}
