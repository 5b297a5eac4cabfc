using Newtonsoft.Json;

namespace Landevio.eBinder.Models
{
    /// <summary>
    /// Response received when updating a role
    /// </summary>
    public class ResponseRenameRole : ResponseBase
    {
        /// <summary>
        /// The main role information
        /// </summary>
        [JsonProperty("role")]
        public RoleModel Role { get; set; }
    }
}
