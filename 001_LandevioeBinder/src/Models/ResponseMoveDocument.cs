using Newtonsoft.Json;

namespace Landevio.eBinder.Models
{
    /// <summary>
    /// Response received when Moving a Document
    /// </summary>
    public class ResponseMoveDocument : ResponseBase
    {
        /// <summary>
        /// Will return null if the user doesn't have access
        /// </summary>
        [JsonProperty("documents")]
        public DocumentModel[] documents { get; set; }
    }
}
