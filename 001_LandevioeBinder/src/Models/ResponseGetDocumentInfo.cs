/*
 * Response wrapping one document's metadata from the document key.
 */
using Newtonsoft.Json;

namespace Landevio.eBinder.Models
{
    public class ResponseGetDocumentInfo : ResponseBase
    {
        [JsonProperty("document")]
        public DocumentModel Document { get; set; }
    }
}
