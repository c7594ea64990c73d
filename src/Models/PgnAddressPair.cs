/*
 * Pairs a pgn value with a target address in two mutable fields.
 */
namespace SelraNia.Models
{
    public struct PgnAddressPair
    {
        public int pgn;
        public int targetAddress;
    }
}
