/*
 * Defines the JSON shapes for a named field value and for a signer entry, with each property
 * mapped to a camel-case key. Both Signature constructors give the same defaults: an approval
 * reason, email notification left on, and no sign-by date.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace Landevio.eBinder.Models
{
    public class Field
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }
    }

    public class Signature
    {
        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("reason")]
        [JsonConverter(typeof(StringEnumConverter))]
        public SignatureReason Reason { get; set; }

        [JsonProperty("skipEmailNotification")]
        public bool SkipEmailNotification { get; set; }

        [JsonProperty("signByDate")]
        public DateTime? SignByDate { get; set; }

        public Signature()
        {
            Reason = SignatureReason.Approval;
            SkipEmailNotification = false;
            SignByDate = null;
        }

        public Signature(string email, SignatureReason reason = SignatureReason.Approval, bool skipEmailNotification = false, DateTime? signByDate = null)
        {
            Email = email;
            Reason = reason;
            SkipEmailNotification = skipEmailNotification;
            SignByDate = signByDate;
        }
    }
}
