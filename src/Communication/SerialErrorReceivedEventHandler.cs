/*
 * Callback signature for handlers receiving SerialErrorReceivedEventArgs when a serial error is
 * reported.
 */
namespace CaldeNex.Communication
{
   public delegate void SerialErrorReceivedEventHandler(object sender, SerialErrorReceivedEventArgs e);
}
