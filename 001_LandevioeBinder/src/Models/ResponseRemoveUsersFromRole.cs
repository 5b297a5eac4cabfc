/*
 * Two role membership responses: the assign one lists the user access entries read from the
 * created key, and the remove one adds no fields.
 */
using Newtonsoft.Json;

namespace Landevio.eBinder.Models
{
    public class ResponseAssignUsersToRole : ResponseBase
    {
        public ResponseAssignUsersToRole()
        {
            Added = new System.Collections.Generic.List<RoleUserAccessModel>();
        }

        [JsonProperty("created")]
        public System.Collections.Generic.List<RoleUserAccessModel> Added { get; set; }
    }

    public class ResponseRemoveUsersFromRole : ResponseBase
    {
    }
}
