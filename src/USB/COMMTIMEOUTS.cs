/*
 * Mirrors the Win32 COMMTIMEOUTS structure for serial port read and write timeouts; the field
 * order must stay as it is for interop.
 */
namespace SelraNia.USB
{
    internal struct COMMTIMEOUTS
    {
        public uint ReadIntervalTimeout;
        public uint ReadTotalTimeoutMultiplier;
        public uint ReadTotalTimeoutConstant;
        public uint WriteTotalTimeoutMultiplier;
        public uint WriteTotalTimeoutConstant;
    }
}
