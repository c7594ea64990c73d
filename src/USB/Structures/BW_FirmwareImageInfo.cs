/*
 * Holds the eight-byte firmware image header (image ID, model type and software version) and
 * checks it against known image and model constants. Load reads the header from a seekable stream
 * at a fixed offset. ToArray packs the same three fields in the same order. The IsValid checks
 * then decide whether the loaded values describe a recognised image.
 */
using System;

namespace SelraNia.USB.Structures
{
    using System.IO;

    public class BW_FirmwareImageInfo
    {
        /// <summary>
        /// Matches the packed layout: 4 bytes of ImageID, then 2 bytes each of ModelType and
        /// SoftwareVersion.
        /// </summary>
        private const int BW_FirmwareImageInfoSize = 8;
        public uint ImageID { get; set; }
        public UInt16 ModelType { get; set; }
        public ushort SoftwareVersion { get; set; }

        /// <summary>
        /// True only when both the image ID check and the model type check pass.
        /// </summary>
        public bool IsValid {
            get { return (IsValidImageID && IsValidModel); }
        }

        public bool IsValidImageID
        {
            get { return (IsExecImage || IsBootImage); }
        }

        public bool IsExecImage
        {
            get { return (ImageID == Resources.Constants.ImageID_Exec); }
        }

        public bool IsBootImage {
            get { return (ImageID == Resources.Constants.ImageID_Boot); }
        }

        public bool IsValidModel
        {
            get 
            {
                // Any ModelType not matched by a case falls through to false.
                switch (ModelType)
                {
                    case Resources.Constants.BwModel_EnetToJ1939:
                    case Resources.Constants.BwModel_EnetToDeviceNet:
                    case Resources.Constants.BwModel_ProfinetToJ1939:
                    case Resources.Constants.BwModel_ProfinetToDeviceNet:
                    case Resources.Constants.BwModel_RtuToJ1939:
                    case Resources.Constants.BwModel_RtuToDeviceNet:
                    case Resources.Constants.BwModel_CCEnetToJ1939:
                    case Resources.Constants.BwModel_CCEnetToDeviceNet:
                    case Resources.Constants.BwModel_CCProfinetToJ1939:
                    case Resources.Constants.BwModel_CCProfinetToDeviceNet:
                    case Resources.Constants.BwModel_BootloaderOnly:
                        return (true);
                }
                return (false);
            }
        }

        /// <summary>
        /// Copies field by field into an existing instance, so destination must not be null; the
        /// ref itself is never reassigned.
        /// </summary>
        public void CopyTo(ref BW_FirmwareImageInfo destination)
        {
            destination.ImageID = ImageID;
            destination.ModelType = ModelType;
            destination.SoftwareVersion = SoftwareVersion;
        }

        public static int Size
        {
            get { return (BW_FirmwareImageInfoSize); }
        }

        /// <summary>
        /// Writes the fields in the order Load reads them, each little-endian as BinaryWriter
        /// writes, for Size bytes in total.
        /// </summary>
        public byte[] ToArray()
        {
            MemoryStream stream = new MemoryStream(BW_FirmwareImageInfo.Size);
            using (BinaryWriter writer = new BinaryWriter(stream, System.Text.Encoding.Default, true))
            {
                writer.Write(ImageID);
                writer.Write(ModelType);
                writer.Write(SoftwareVersion);

                return (stream.ToArray());
            }
        }

        public void Load(Stream theStream)
        {
            // Needs a seekable stream; reading starts at FirmwareInfo_Offset from the start,
            // wherever the stream was positioned before.
            theStream.Seek(Resources.Constants.FirmwareInfo_Offset, System.IO.SeekOrigin.Begin);

            // leaveOpen is true, so the caller's stream stays open after the reader is disposed.
            using (BinaryReader reader = new BinaryReader(theStream, System.Text.Encoding.Default, true))
            {
                try
                {
                    ImageID = reader.ReadUInt32();
                    ModelType = reader.ReadUInt16();
                    SoftwareVersion = reader.ReadUInt16();
                }
                catch (Exception ex)
                {
                    // A short stream ends the read with an exception that is logged and not
                    // rethrown; fields read before it keep their new values, and the rest keep
                    // their old ones.
                    EventLog.Instance.Log("{0}.Load: \"{1}\"", this.GetType().Name, ex.Message);
                }
            }
        }


        public BW_FirmwareImageInfo()
        { }

        public BW_FirmwareImageInfo(uint imageID, ushort modelType, ushort softwareVersion)
        {
            ImageID = imageID;
            ModelType = modelType;
            SoftwareVersion = softwareVersion;
        }

    }

}
