using Newtonsoft.Json;
using System;

namespace Landevio.eBinder.Models
{
    /// <summary>
    /// A signature applied to a document version, with the signing user's summary and the signing
    /// reason.
    /// </summary>
    public class SignatureModel
    {
        /// <summary>
        /// Represents the version of the document on which the signature was applied.
        /// </summary>
        [JsonProperty("version")]
        public int Version { get; set; }

        /// <summary>
        /// Id of the signature request
        /// </summary>
        [JsonProperty("signatureId")]
        public string SignatureId { get; set; }

        /// <summary>
        /// Summary information about the user that the signature request was sent to
        /// </summary>
        [JsonProperty("user")]
        public UserSummaryModel User { get; set; }

        /// <summary>
        /// The reason for signing the document.
        /// </summary>
        [JsonProperty("reason")]
        public SignatureReason Reason { get; set; }

        /// <summary>
        /// Timestamp of when the signature was submitted
        /// </summary>
        [JsonProperty("timestamp")]
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Date the signature request was created
        /// </summary>
        [JsonProperty("createdAt")]
        public DateTime CreatedBy { get; set; }

        /// <summary>
        /// Sequence number given.  If you provide a user Id, it will attempt to set the sequence and increment subsequent signature requests to flow in the order your requestors provide sign requests on a document.
        /// </summary>
        [JsonProperty("sequence")]
        public int Sequence { get; set; }
    }
}
