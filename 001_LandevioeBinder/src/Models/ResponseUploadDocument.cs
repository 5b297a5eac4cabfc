using Newtonsoft.Json;

namespace Landevio.eBinder.Models
{
    /// <summary>
    /// Response received when requesting a document upload
    /// </summary>
    public class ResponseUploadDocument : ResponseBase
    {
        /// <summary>
        /// Uploaded document information
        /// </summary>
        [JsonProperty("document")]
        public DocumentModel Document { get;set; }
    }
}
