using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace Landevio.eBinder.Models
{
    /// <summary>
    /// Fields sent to change an existing signature request; Id picks the request, and the rest
    /// replaces its settings.
    /// </summary>
    public class UpdateSignatureRequestModel
    {
        /// <summary>
        /// A signature request that can be updated.  It is the id of a signature request.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Must be one of the following:  CLOSURE, REVIEW, GWD_APPROVAL, SITE_APPROVAL
        /// </summary>
        [JsonProperty("reason")]
        [JsonConverter(typeof(StringEnumConverter))]
        public SignatureReason Reason { get; set; }

        /// <summary>
        /// 1F_ES = 1 Factor Electronic Signature, 1F_ERS = 1 Factor Electronic Signature with Reuse, 2F_ES = Electronic Signature and Reason, 2F_ERS = Electronic Signature with Reuse and Reason
        /// </summary>
        [JsonProperty("method")]
        [JsonConverter(typeof(StringEnumConverter))]
        public SignatureMethod Method { get; set; }

        /// <summary>
        /// Date to sign by.  Used for reminder email notifications.
        /// </summary>
        [JsonProperty("signByDate")]
        public DateTime? SignByDate { get; set; }

        /// <summary>
        /// Indicates the creator of the signature request desires to be notified when the user has signed the request.
        /// </summary>
        [JsonProperty("notifyRequestorWhenSigned")]
        public bool NotifyRequestorWhenSigned { get; set; }
    }
}
