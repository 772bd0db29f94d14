using System.IO.Ports;

namespace CaldeNex.Communication
{
    /// <summary>
    /// The virtual serial port of one device. The framework's SerialPort does the work: Open,
    /// Close, the timeouts and the byte reads and writes are its own.
    /// </summary>
    public class UsbSerialPort : SerialPort
    {
        public UsbSerialPort(string portName)
            : base(portName)
        {
        }
    }
}
