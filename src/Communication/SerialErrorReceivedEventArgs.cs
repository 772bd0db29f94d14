/*
 * Event data for one serial error: the constructor, callable only inside the assembly, stores a
 * SerialError kind that EventType exposes read-only.
 */
using System;

namespace CaldeNex.Communication
{
    public class SerialErrorReceivedEventArgs : EventArgs
    {
        private SerialError eventType;

        // constructor
        internal SerialErrorReceivedEventArgs(SerialError eventType)
        {
            this.eventType = eventType;
        }

        // properties
        public SerialError EventType
        {
            get { return eventType; }
        }
    }
}
