using System.Runtime.InteropServices;

namespace SelraNia.USB
{
    /// <summary>
    /// The fields are in the same order as the Win32 DCB structure (28 bytes), so keep this layout.
    /// The bit fields live in one flags DWORD; Binary is bit 0 and AbortOnError bit 14 (the DTR and
    /// RTS controls, see DtrControl and RtsControl, are the 2-bit fields at bits 4 and 12).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct DCB
    {
        public uint DCBLength;
        public uint BaudRate;
        public uint Flags;
        public ushort Reserved;
        public ushort XonLim;
        public ushort XoffLim;
        public byte ByteSize;
        public DcbParity Parity;
        public DcbStopBits StopBits;
        public byte XonChar;
        public byte XoffChar;
        public byte ErrorChar;
        public byte EofChar;
        public byte EvtChar;
        public ushort Reserved1;

        public bool Binary
        {
            get { return (Flags & 0x0001) != 0; }
            set { Flags = value ? (Flags | 0x0001) : (Flags & ~0x0001u); }
        }

        public bool AbortOnError
        {
            get { return (Flags & 0x4000) != 0; }
            set { Flags = value ? (Flags | 0x4000) : (Flags & ~0x4000u); }
        }
    }
}
