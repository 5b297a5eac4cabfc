/*
 * Edits the has flags of a permission tree in place. ResetAllPermissions clears every leaf at any
 * depth. SetAllPermissions marks each leaf whose client id is in a given list, ignoring case,
 * along with every leaf below a marked one. Both do nothing when the tree or its top list is null.
 * Setting only ORs into Has, so flags already true stay true unless a reset comes first.
 */
using System.Collections.Generic;
using System.Linq;

namespace Landevio.eBinder.Models
{
    public class ObjectPermission : ResponseGetPermissions
    {
        public void ResetAllPermissions()
        {
            if (Tree == null) return;
            if (Tree.Permissions == null) return;

            foreach (var privilegeLeaf in Tree.Permissions)
            {
                ResetPermissions(privilegeLeaf);
            }
        }

        private void ResetPermissions(PrivilegeLeaf leaf)
        {
            leaf.Has = false;

            if (leaf.Permissions != null)
            {
                foreach (var childLeaf in leaf.Permissions)
                {
                    ResetPermissions(childLeaf);
                }
            }
        }

        /// <summary>
        /// Traverses the return tree to set the desire values based on the passed list. privilegeIds needs to be the 
        /// clientids that we are interested in having set to true.
        /// </summary>
        public void SetAllPermissions(IEnumerable<string> privilegeIds)
        {
            if (Tree == null) return;
            if (Tree.Permissions == null) return;

            foreach (var privilegeLeaf in Tree.Permissions)
            {
                SetPermissions(privilegeLeaf, privilegeIds, false);
            }
        }

        private void SetPermissions(PrivilegeLeaf leaf, IEnumerable<string> privilegeIds, bool propagate = false)
        {
            if (privilegeIds == null)
            {
                return;
            }

            if (propagate)
            {
                leaf.Has = true;
            }
            else
            {
                // A leaf keeps an existing true and becomes true when its ClientId is listed; e.g.
                // ids {"Edit"} marks a leaf with ClientId "edit".
                leaf.Has |= privilegeIds.Contains(leaf.ClientId, System.StringComparer.InvariantCultureIgnoreCase);
            }

            if (leaf.Permissions != null)
            {
                foreach (var childLeaf in leaf.Permissions)
                {
                    // The parent's result becomes the child's propagate flag, so once a leaf is
                    // true its whole subtree is set true regardless of the ids.
                    SetPermissions(childLeaf, privilegeIds, leaf.Has);
                }
            }
        }
    }
}
