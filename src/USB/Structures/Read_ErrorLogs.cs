using System.IO;
using System.Text;

namespace SelraNia.USB.Structures
{
    /// <summary>
    /// Error log reply: a ushort length, then a fixed 700-byte area of single-byte characters:
    /// 2+700 = 702 = Size. ErrorLog holds only the ErrorLogsLength characters in use.
    /// </summary>
    public class Read_ErrorLogs : StructureBase
    {
        private const int ErrorLogTextSize = 700;
        private const int Read_ErrorLogsSize = 2 + ErrorLogTextSize;
        public Read_ErrorLogs()
        { }

        public ushort ErrorLogsLength { get; set; }
        public char[] ErrorLog { get; set; } = new char[0];

        public static int Size
        {
            get { return (Read_ErrorLogsSize); }
        }

        /// <summary>
        /// The whole text area is always read, so the reader ends at Size. A length above 700
        /// throws, so Load reports false.
        /// </summary>
        public override void ExtractData(BinaryReader reader)
        {
            ErrorLogsLength = reader.ReadUInt16();
            byte[] text = reader.ReadBytes(ErrorLogTextSize);
            ErrorLog = Encoding.Default.GetChars(text, 0, ErrorLogsLength);
        }
    }
}
