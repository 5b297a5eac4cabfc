using Newtonsoft.Json;
using System;

namespace Landevio.eBinder.Models
{
    /// <summary>
    /// Response received when a document is created, carrying its ids, version and originating
    /// template.
    /// </summary>
    public class ResponseDocumentCreated : ResponseBase
    {
        /// <summary>
        /// Highly sensitive internal system document id.  Recommended to use ExternalId for a lower sensitive identifier to keep for your reference.
        /// </summary>
        [JsonProperty("documentId")]
        public string DocumentId { get; set; }

        /// <summary>
        /// External reference Id.  Low sensitive.
        /// </summary>
        [JsonProperty("externalId")]
        public string ExternalId { get; set; }

        /// <summary>
        /// Version of the newly created document
        /// </summary>
        [JsonProperty("version")]
        public int Version { get; set; }

        /// <summary>
        /// Template Id that is associated with the document creation.
        /// </summary>
        [JsonProperty("templateId")]
        public string TemplateId { get; set; }
    }
}
