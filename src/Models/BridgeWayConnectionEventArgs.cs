/*
 * Carries a connection's maximum message size, model type and serial number, stamped with the
 * local time at creation.
 */
using System;

namespace SelraNia.Models
{
    public class BridgeWayConnectionEventArgs : EventArgs
    {
        public BridgeWayConnectionEventArgs()
        {
            Timestamp = DateTime.Now;
        }
        public DateTime Timestamp { get; set; }

        public ushort   MaxMessageSize { get; set; }
        public ushort   ModelType { get; set; }
        public uint     SerialNumber { get; set; }
    }
}
