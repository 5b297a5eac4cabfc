using Newtonsoft.Json;
using System;

namespace Landevio.eBinder.Models
{
    /// <summary>
    /// Response received when a document is signed, approved or rejected; Status, Comment and
    /// Reason are filled only for the matching operation.
    /// </summary>
    public class ResponseDocumentSigned : ResponseBase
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
        /// Name associated with the file that was signed
        /// </summary>
        [JsonProperty("docName")]
        public string DocName { get; set; }

        /// <summary>
        /// Name of the person who signed
        /// </summary>
        [JsonProperty("signorName")]
        public string SignorName { get; set; }

        /// <summary>
        /// Email of the person who signed
        /// </summary>
        [JsonProperty("signorEmail")]
        public string SignorEmail { get; set; }

        /// <summary>
        /// Email of the person who requested a signature
        /// </summary>
        [JsonProperty("requestingUserEmail")]
        public string RequestingUserEmail { get; set; }

        /// <summary>
        /// Link you can use to manage the document you just signed
        /// </summary>
        [JsonProperty("link")]
        public string Link { get; set; }

        /// <summary>
        /// Datetime of when the user signed the document.
        /// </summary>
        [JsonProperty("signedAt")]
        public DateTime? SignedAt { get; set; }

        /// <summary>
        /// Version of the document that was signed
        /// </summary>
        [JsonProperty("version")]
        public int Version { get; set; }

        /// <summary>
        /// Indicates whether the document has an approval required setting.  If page access for the user is configured to require an approval when signing, then approvalRequired would be true.
        /// </summary>
        [JsonProperty("approvalRequired")]
        public bool ApprovalRequired { get; set; }

        /// <summary>
        /// Action taken to generate this response.  Possible answers are: document_signed, workflow_approve, workflow_reject
        /// </summary>
        [JsonProperty("documentAction")]
        public string DocumentAction { get; set; }

        /// <summary>
        /// Only returned when an approval or reject is done.  Indicates the final sign status of the record.  Possible answers are: SIGNED, APPROVED, REJECTED
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// Only returned for approvals and ignored for sign operations.  Indicates a reason for approval.
        /// </summary>
        [JsonProperty("comment")]
        public string Comment { get; set; }

        /// <summary>
        /// Only returned for a reject and ignored for sign and approval operations.  Indicates a reason for rejection.
        /// </summary>
        [JsonProperty("reason")]
        public string Reason { get; set; }
    }
}
