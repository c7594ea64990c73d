using System;

namespace SelraNia.USB.Structures
{
    using System.IO;

    /// <summary>
    /// Eight-byte image descriptor: a 4-byte ID and two 2-byte fields, little-endian as
    /// BinaryWriter writes them.
    /// </summary>
    public class BW_FirmwareImageInfo
    {
        private const int BW_FirmwareImageInfoSize = 8;
        public uint ImageID { get; set; }
        public UInt16 ModelType { get; set; }
        public ushort SoftwareVersion { get; set; }

        public bool IsValid {
            get { return (IsValidImageID && IsValidModel); }
        }

        public bool IsValidImageID
        {
            get { return (IsExecImage || IsBootImage); }
        }

        public bool IsExecImage
        {
            get { return (ImageID == 0xDDE3ECDD); }
        }

        public bool IsBootImage {
            get { return (ImageID == 0xCCB00FCC); }
        }

        public bool IsValidModel
        {
            get 
            {
                switch (ModelType)
                {
                    case 0x0101:
                    case 0x0102:
                    case 0x0201:
                    case 0x0202:
                    case 0x0301:
                    case 0x0302:
                    case 0x0401:
                    case 0x0402:
                    case 0x0501:
                    case 0x0502:
                    case 0xB0B0:
                        return (true);
                }
                return (false);
            }
        }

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
            // The descriptor is read from a fixed offset of 512 bytes into the image stream.
            theStream.Seek(512, System.IO.SeekOrigin.Begin);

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
