/*
 * Response holding two lists of signature request entries, read from the signatures and
 * signatureRequests keys; either stays null when its key is absent.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Landevio.eBinder.Models
{
    public class ResponseGetDocumentSignatures : ResponseBase
    {
        [JsonProperty("signatures")]
        public List<SignatureRequestModel> Signatures { get; set; }

        [JsonProperty("signatureRequests")]
        public List<SignatureRequestModel> SignatureRequests { get; set; }
    }
}
