/*
 * Response holding the current user, read from the user key.
 */
using Newtonsoft.Json;

namespace Landevio.eBinder.Models
{
    public class ResponseGetCurrentUser : ResponseBase
    {
        [JsonProperty("user")]
        public UserModel User { get; set; }
    }
}
