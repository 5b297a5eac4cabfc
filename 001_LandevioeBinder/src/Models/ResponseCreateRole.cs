using Newtonsoft.Json;

namespace Landevio.eBinder.Models
{
    /// <summary>
    /// Response received when sending create role request
    /// </summary>
    public class ResponseCreateRole : ResponseBase
    {
        /// <summary>
        /// Our newly created role
        /// </summary>
        [JsonProperty("role")]
        public RoleModel Role { get; set; }
    }

}
