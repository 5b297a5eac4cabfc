using Newtonsoft.Json;

namespace Landevio.eBinder.Models
{
    /// <summary>
    /// Role management reply, which the client nests under "rolemanagement".
    /// </summary>
    public class ResponseRoleManagement : ResponseBase
    {
        [JsonProperty("rolemanagement")]
        public Middleware.ResponseRoleManagement RoleManagement { get; set; }
    }
}
