/*
 * Byte-sized stop-bit codes matching the Win32 DCB stop-bit values.
 */
namespace SelraNia.USB
{
    public enum DcbStopBits : byte
    {
        One = 0,
        OnePointFive = 1,
        Two = 2
    }
}
