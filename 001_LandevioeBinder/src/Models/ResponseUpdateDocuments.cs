using System.Collections.Generic;
using Newtonsoft.Json;

namespace Landevio.eBinder.Models
{
    /// <summary>
    /// Response received when sending request to UpdateDocuments
    /// </summary>
    public class ResponseUpdateDocuments : ResponseBase
    {
        /// <summary>
        /// Updated Documents we requested
        /// </summary>
        [JsonProperty("documents")]
        public List<DocumentModel> Documents { get; set; }
    }
}
