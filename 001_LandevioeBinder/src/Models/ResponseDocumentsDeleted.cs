using System.Collections.Generic;
using Newtonsoft.Json;

namespace Landevio.eBinder.Models
{
    /// <summary>
    /// Response received when deleting documents; Errors lists the failures reported for the
    /// documents requested.
    /// </summary>
    public class ResponseDocumentsDeleted : ResponseBase
    {
        /// <summary>
        /// Errors received while deleting the documents we requested
        /// </summary>
        [JsonProperty("errors")]
        public List<ErrorModel> Errors { get; set; }
    }
}
