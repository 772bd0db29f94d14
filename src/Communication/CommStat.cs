/*
 * Plain data record holding a flags word and incoming and outgoing byte counts.
 */
namespace CaldeNex.Communication
{
    internal struct CommStat
    {
        public uint flags;
        public uint BytesIn;
        public uint BytesOut;
    }

}
