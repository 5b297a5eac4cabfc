/*
 * Permission response with a subject role and a tree; ToObjectPermission copies both into an
 * ObjectPermission so the flags can be edited.
 */
using Landevio.eBinder.Utilities;
using Newtonsoft.Json;

namespace Landevio.eBinder.Models
{
    public class ResponseGetPermissions : ResponseBase
    {
        [JsonProperty("subject")]
        public RoleModel Subject { get; set; }

        [JsonProperty("tree")]
        public PermissionTree Tree { get; set; }

        public ObjectPermission ToObjectPermission()
        {
            var op = new ObjectPermission();
            if (Tree != null)
            {
                // Clone is memberwise, so op.Tree shares its leaf objects with this response's
                // tree.
                op.Tree = Tree.Clone() as PermissionTree;
            }

            if (Subject != null)
            {
                op.Subject = Subject.Clone() as RoleModel;
            }

            return op;
        }
    }
}
