/*
 * Adds GZip helpers to the chunked operation base. CompressFile gzips a whole file into memory,
 * and Decompress expands a gzipped memory stream. Both log failures and return an empty stream
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace SelraNia.USB.Operations
{
    public class OperationCompressionBase : OperationChunkBase
    {
        #region Constructor
        public OperationCompressionBase()
            : base()
        {

        }
        #endregion

        #region Compression Methods
        public MemoryStream CompressFile(string filePath)
        {
            // Initialize destination memoryStream
            MemoryStream gzStream = new MemoryStream();
            
            try
            {
                using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    // leaveOpen is true so gzStream stays usable after the GZipStream is disposed.
                    // That disposal writes out the remaining compressed data, so gzStream is
                    // complete only after this block ends.
                    using (GZipStream compressedStream = new GZipStream(gzStream, CompressionMode.Compress, true))
                    {
                        fileStream.CopyTo(compressedStream);
                    }

                }
            }
            catch (Exception ex)
            {
                EventLog.Instance.Log(GetType().Name + ".CompressFile: Error compressing \"{0}\": {1}", filePath, ex.Message);
                // A partly written stream is replaced with an empty one.
                gzStream = new MemoryStream();
            }

            // The returned stream is positioned at its end, so a caller must seek to 0 before
            // reading it, or use ToArray.
            return gzStream;
        }

        public MemoryStream Decompress(MemoryStream compressed)
        {
            MemoryStream uncompressedStream = new MemoryStream();

            try
            {
                // Reads from the compressed stream's current position and leaves that stream open.
                // The returned stream ends positioned at its end.
                using (GZipStream decompressedStream = new GZipStream(compressed, CompressionMode.Decompress, true))
                {
                    decompressedStream.CopyTo(uncompressedStream);
                }
            }
            catch (Exception ex)
            {
                EventLog.Instance.Log(GetType().Name + ".Decompress: Error decompressing stream: {0}", ex.Message);
                uncompressedStream = new MemoryStream();
            }

            return uncompressedStream;
        }
        #endregion
    }
}
