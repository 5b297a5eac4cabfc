/*
 * Holds one service error: a numeric status code, an error label and a message.
 */
using Newtonsoft.Json;

namespace Landevio.eBinder.Models
{
    public class ErrorModel
    {
        [JsonProperty("statusCode")]
        public int StatusCode { get; set; }

        [JsonProperty("error")]
        public string Error { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }
    }
}
