/*
 * Base for binary device structures. Load and Save wrap a MemoryStream in a reader or writer that
 * leaves the stream open, and hand the field layout to ExtractData and PackData, which subclasses
 * override. Load logs a failure, such as a stream ending too early, and returns false, while Save
 * only logs.
 */
using System;
using System.IO;
using System.Text;

using SelraNia.Mvvm;

namespace SelraNia.USB.Structures
{
    public class StructureBase : ObservableObject
    {
        public bool Load(MemoryStream memStream)
        {
            // Reading starts at the stream's current position, and the stream stays open after the
            // reader is disposed.
            using (BinaryReader memReader = new BinaryReader(memStream, Encoding.Default, true))
            {
                try
                {
                    ExtractData(memReader);
                    return true;
                }
                catch (Exception ex)
                {
                    EventLog.Instance.Log("{0}.Load: {1}", GetType().Name, ex.Message);
                    return false;
                }
            }
        }

        public void Save(MemoryStream memStream)
        {
            using (BinaryWriter memWriter = new BinaryWriter(memStream, Encoding.Default, true))
            {
                try
                {
                    PackData(memWriter);
                }
                catch (Exception ex)
                {
                    EventLog.Instance.Log("{0}.Save: {1}", GetType().Name, ex.Message);
                }
            }
        }

        public MemoryStream ToMemoryStream()
        {
            MemoryStream ms = new MemoryStream();
            // Save leaves the stream positioned at its end, so callers must rewind before reading
            // it.
            Save(ms);
            return ms;
        }

        public byte[] ToArray()
        {
            return ToMemoryStream().ToArray();
        }

        /// <summary>
        /// The base versions throw, so without an override Load returns false and Save only logs
        /// the error.
        /// </summary>
        public virtual void ExtractData(BinaryReader reader)
        {
            throw new NotImplementedException(string.Format("{0}.ExtractData", GetType().Name));
        }

        public virtual void PackData(BinaryWriter writer)
        {
            throw new NotImplementedException(string.Format("{0}.PackData", GetType().Name));
        }

    }
}
