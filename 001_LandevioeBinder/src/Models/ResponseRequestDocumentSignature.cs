/*
 * Signature request response: the new and updated request entries, plus how many earlier requests
 * were cancelled.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Landevio.eBinder.Models
{
    public class ResponseRequestDocumentSignature : ResponseBase
    {
        [JsonProperty("newRequests")]
        public List<SignatureRequestModel> NewRequests { get; set; }

        [JsonProperty("updatedRequests")]
        public List<SignatureRequestModel> UpdatedRequests { get; set; }

        [JsonProperty("cancelledRequestCount")]
        public int CancelledRequestCount { get; set; }
    }
}
