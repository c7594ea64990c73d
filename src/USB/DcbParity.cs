/*
 * Byte-sized parity codes matching the Win32 DCB parity values.
 */
namespace SelraNia.USB
{
    public enum DcbParity : byte
    {
        None = 0,
        Odd = 1,
        Even = 2,
        Mark = 3,
        Space = 4
    }
}
