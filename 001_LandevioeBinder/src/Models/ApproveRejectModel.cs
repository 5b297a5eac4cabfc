/*
 * Shapes an approve/reject request and two responses built on ResponseBase. The request wraps a
 * list of document attribute sets plus the creator's email. One response reports a document's
 * status change, with its current and previous status and a reason; the other reports a
 * per-document failure with an application error code and message.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Landevio.eBinder.Models
{

    public class RequestExecuteActionGroupApproveReject
    {
        public RequestExecuteActionGroupApproveReject()
        {
            // Documents starts empty, so a request with no documents added serializes an empty
            // array instead of null.
            Documents = new List<ApproveRejectDocumentAttributes>();
        }

        [JsonProperty("documents")]
        public List<ApproveRejectDocumentAttributes> Documents { get; set; }

        [JsonProperty("externalCreatorEmail")]
        public string ExternalCreatorEmail { get; set; }
    }



    public class ResponseActionGroupApproveRejectDocumentStatusChanged : ResponseBase
    {
        [JsonProperty("documentId")]
        public string DocumentId { get; set; }

        [JsonProperty("externalId")]
        public string ExternalId { get; set; }

        /// <summary>
        /// IN_PROGRESS, REJECTED, APPROVED, CANCELLED
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// Status and PreviousStatus are plain strings, so any value the service sends is kept
        /// without checking it against a fixed set.
        /// </summary>
        [JsonProperty("previousStatus")]
        public string PreviousStatus { get; set; }

        [JsonProperty("reason")]
        public string Reason { get; set; }
    }

    public class ResponseActionGroupError : ResponseBase
    {
        [JsonProperty("documentId")]
        public string DocumentId { get; set; }

        [JsonProperty("externalId")]
        public string ExternalId { get; set; }

        [JsonProperty("templateId")]
        public string TemplateId { get; set; }

        [JsonProperty("applicationErrorCode")]
        public string ApplicationErrorCode { get; set; }

        [JsonProperty("applicationErrorMessage")]
        public string ApplicationErrorMessage { get; set; }
    }
}
