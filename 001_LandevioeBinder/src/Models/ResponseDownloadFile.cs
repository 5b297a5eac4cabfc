namespace Landevio.eBinder.Models
{
    /// <summary>
    /// Response received when sending a download file request
    /// </summary>
    public class ResponseDownloadFile : ResponseBase
    {
        /// <summary>
        /// Contains data of requested file.
        /// </summary>
        public byte[]  Buffer { get; set; }
        /// <summary>
        /// Name of requested file.
        /// </summary>
        public string FileName { get; set; }
    }

}
