/*
 * Serial error kinds, each a distinct bit value, carried by SerialErrorReceivedEventArgs.
 */
namespace CaldeNex.Communication
{
    public enum SerialError
    {
        RXOver = 1,
        Overrun = 2,
        RXParity = 4,
        Frame = 8,
        TXFull = 256
    }
}
