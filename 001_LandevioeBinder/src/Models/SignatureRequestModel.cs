using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace Landevio.eBinder.Models
{
    /// <summary>
    /// A signature request on a document. Id and Sequence have private setters, so they are filled
    /// only from JSON and cannot be set by callers.
    /// </summary>
    public class SignatureRequestModel
    {
        /// <summary>
        /// Identicates the request such that is can be referenced for modification in the future.  Not sensitive.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; private set; }

        /// <summary>
        /// Must be one of the following:  CLOSURE, REVIEW, GWD_APPROVAL, SITE_APPROVAL
        /// </summary>
        [JsonProperty("reason")]
        [JsonConverter(typeof(StringEnumConverter))]
        public SignatureReason Reason { get; set; }

        /// <summary>
        /// User Id that the request is submitted to be signed by
        /// </summary>
        [JsonProperty("userId")]
        public string UserId { get; set; }

        /// <summary>
        /// 1F_ES = 1 Factor Electronic Signature, 1F_ERS = 1 Factor Electronic Signature with Reuse, 2F_ES = Electronic Signature and Reason, 2F_ERS = Electronic Signature with Reuse and Reason
        /// </summary>
        [JsonProperty("method")]
        [JsonConverter(typeof(StringEnumConverter))]
        public SignatureMethod Method { get; set; }

        /// <summary>
        /// Date that this signature needs to be signed
        /// </summary>
        [JsonProperty("signByDate")]
        public DateTime? SignByDate { get; set; }

        /// <summary>
        /// Indicates whether or not to send the user an email about the signature request
        /// </summary>
        [JsonProperty("skipEmailNotification")]
        public bool SkipEmailNotification { get; set; }

        /// <summary>
        /// Indicates creator of the request wants to be notified when the user has signed.
        /// </summary>
        [JsonProperty("notifyRequestorWhenSigned")]
        public bool NotifyRequestorWhenSigned { get; set; }

        /// <summary>
        /// Sequence number given.  If you provide a user Id, it will attempt to set the sequence and increment subsequent signature requests to flow in the order your requestors provide sign requests on a document.
        /// </summary>
        [JsonProperty("sequence")]
        public int Sequence { get; private set; }

        /// <summary>
        /// Converst SignatureRequestModel to an UpdateSignatureRequestModel
        /// </summary>
        /// <returns></returns>
        public UpdateSignatureRequestModel ToUpdateSignatureRequestModel()
        {
            // Copies only the fields an update accepts; UserId, SkipEmailNotification and Sequence
            // are not carried over.
            return new UpdateSignatureRequestModel
            {
                Id = this.Id,
                Method = this.Method,
                Reason = this.Reason,
                SignByDate = this.SignByDate,
                NotifyRequestorWhenSigned = this.NotifyRequestorWhenSigned
            };
        }
    }
}
