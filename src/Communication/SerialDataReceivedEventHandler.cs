/*
 * Callback signature for handlers notified when serial data is received.
 */
namespace CaldeNex.Communication
{
   public delegate void SerialDataReceivedEventHandler(object sender, SerialDataReceivedEventArgs e);
}
