using System;

namespace CaldeNex.Communication
{
    public class SerialDataReceivedEventArgs : EventArgs
    {
        private SerialData eventType;

        // constructor
        internal SerialDataReceivedEventArgs(SerialData eventType)
        {
            this.eventType = eventType;
        }

        // properties
        public SerialData EventType
        {
            get { return eventType; }
        }
    }
}
