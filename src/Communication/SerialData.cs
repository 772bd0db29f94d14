/*
 * Kinds of serial receive events: characters arrived, or an end-of-file marker.
 */
namespace CaldeNex.Communication
{
    public enum SerialData
    {
        Chars = 1,
        Eof = 2
    }
}
