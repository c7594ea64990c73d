namespace SelraNia.USB.Structures
{
    /// <summary>
    /// Ten-byte download request: the image ID, the image size in bytes and the chunk size.
    /// CmdStartFirmwareDownload.PreparePayload writes them in this order.
    /// </summary>
    public class FW_StartDownload
    {
        public uint ImageID { get; set; }
        public uint ImageSize { get; set; }
        public ushort ChunkSize { get; set; }

        public void CopyTo(ref FW_StartDownload destination)
        {
            destination.ImageID = ImageID;
            destination.ImageSize = ImageSize;
            destination.ChunkSize = ChunkSize;
        }
    }
}
