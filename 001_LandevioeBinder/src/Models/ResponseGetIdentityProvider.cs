/*
 * Response holding an isRemote flag and a login URL string.
 */
using Newtonsoft.Json;

namespace Landevio.eBinder.Models
{
    public class ResponseGetIdentityProvider : ResponseBase
    {
        [JsonProperty("isRemote")]
        public bool IsRemote { get; set; }

        [JsonProperty("loginUrl")]
        public string LoginUrl { get; set; }
    }
}
