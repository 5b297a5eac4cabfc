using System.Collections.Generic;
using Newtonsoft.Json;

namespace Landevio.eBinder.Models
{
    /// <summary>
    /// Reply to a signature request for a case.
    /// </summary>
    public class ResponseSignatureRequests : ResponseBase
    {
        [JsonProperty("caseId")]
        public string CaseId { get; set; }

        [JsonProperty("signatures")]
        public List<SignatureRequestModel> Signatures { get; set; }
    }

    /// <summary>
    /// Reply to an update of a case's signature requests.
    /// </summary>
    public class ResponseUpdateSignatureRequests : ResponseSignatureRequests
    {
    }

    /// <summary>
    /// Reply to a cancellation of a case's signature requests.
    /// </summary>
    public class ResponseCancelSignatureRequests : ResponseBase
    {
        [JsonProperty("caseId")]
        public string CaseId { get; set; }

        [JsonProperty("cancelledRequestCount")]
        public int CancelledRequestCount { get; set; }
    }
}
