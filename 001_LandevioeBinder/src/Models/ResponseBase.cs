using System.Net;
using Newtonsoft.Json;

namespace Landevio.eBinder.Models
{
    /// <summary>
    /// Contains the response base to any eBinder call
    /// </summary>
    public class ResponseBase
    {

        /// <summary>
        /// Id of the request on AWS
        /// </summary>
        [JsonProperty("requestId")]
        public string RequestId { get; set; }

        /// <summary>
        /// Id of the request on AWS.
        /// </summary>
        [JsonProperty("extendedRequestId")]
        public string ExtendedRequestId { get; set; }

        /// <summary>
        /// Id of the request on AWS.
        /// </summary>
        [JsonProperty("clientRequestId")]
        public string ClientRequestId { get; set; }

        /// <summary>
        /// Status code response from eBinder API.
        /// </summary>
        [JsonProperty("statusCode")]
        public int StatusCode { get; set; }

        /// <summary>
        /// Error response from eBinder API.
        /// </summary>
        [JsonProperty("error")]
        public string Error { get; set; }
        
        /// <summary>
        /// Message response from eBinder API.
        /// </summary>
        [JsonProperty("message")]
        public string Message { get; set; }

        /// <summary>
        /// Reply of a study startup call, which the client nests under "studystartup".
        /// </summary>
        [JsonProperty("studystartup")]
        public Newtonsoft.Json.Linq.JToken StudyStartup { get; set; }

        /// <summary>
        /// Error body returned with a 401, 403 or 422.
        /// </summary>
        public class JsonErrorProperty : ErrorModel
        {
        }

        /// <summary>
        /// Indicates whether we received an error from the API
        /// </summary>
        [JsonProperty("hasError")]
        public bool HasError
        {
            // Computed on every read and has no setter, so it is written when serialising but
            // never populated when reading a reply.
            get
            {
                // Any of three signs counts as an error: a non-blank error, a non-blank message,
                // or a status code of 400 or above. A status code of 0, when the reply omits it,
                // alone does not count as an error.
                return !string.IsNullOrWhiteSpace(Error) ||
                       !string.IsNullOrWhiteSpace(Message) ||
                       StatusCode >= (int) HttpStatusCode.BadRequest;
            }
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // Leaves out properties still holding their default values, so an unset StatusCode of
            // 0 or a null string does not appear in the text.
            var settings = new JsonSerializerSettings()
            {
                DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate,
                Formatting = Formatting.Indented
            };

            // Runs the serializer over the whole object, so properties added by derived response
            // types are included too.
            return JsonConvert.SerializeObject(this, settings);
        }
    }
}
