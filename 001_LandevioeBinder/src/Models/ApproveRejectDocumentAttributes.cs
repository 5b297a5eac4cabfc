/*
 * Describes one document in an approve/reject request: its template, title, location, signers,
 * external id, optional expiry and field values.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Landevio.eBinder.Models
{
    public class ApproveRejectDocumentAttributes
    {
        /// <summary>
        /// Both lists start empty, so callers can add signers and fields without a null check.
        /// </summary>
        public ApproveRejectDocumentAttributes()
        {
            Signers = new List<Signature>();
            Fields = new List<Field>();
        }

        [JsonProperty("templateId")]
        public string TemplateId { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("location")]
        public string Location { get; set; }

        [JsonProperty("signers")]
        public List<Signature> Signers { get; set; }

        [JsonProperty("externalId")]
        public string ExternalId { get; set; }

        /// <summary>
        /// With no expiry set, the key is left out of the JSON; this overrides the serializer-wide
        /// null setting.
        /// </summary>
        [JsonProperty("expirationDate", NullValueHandling = NullValueHandling.Ignore)]
        public DateTimeOffset? ExpirationDate { get; set; }

        [JsonProperty("fields")]
        public List<Field> Fields { get; set; }
    }
}
