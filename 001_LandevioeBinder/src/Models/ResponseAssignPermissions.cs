/*
 * Response to a permission assignment, carrying the affected role.
 */
using Newtonsoft.Json;

namespace Landevio.eBinder.Models
{
    public class ResponseAssignPermissions : ResponseBase
    {
        [JsonProperty("role")]
        public RoleModel Role { get; set; }
    }
}
