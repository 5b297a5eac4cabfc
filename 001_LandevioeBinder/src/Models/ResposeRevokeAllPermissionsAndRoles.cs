/*
 * Response to revoking a user's permissions and roles, holding the subject user and a role list
 * that starts empty.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Landevio.eBinder.Models
{
    public class ResposeRevokeAllPermissionsAndRoles : ResponseBase
    {
        public ResposeRevokeAllPermissionsAndRoles()
        {
            Roles = new List<RoleModel>();
        }

        [JsonProperty("subject")]
        public UserModel Subject { get; set; }

        [JsonProperty("roles")]
        public List<RoleModel> Roles { get; set; }
    }
}
