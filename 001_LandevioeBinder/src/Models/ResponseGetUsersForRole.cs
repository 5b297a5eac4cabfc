using System.Collections.Generic;
using Newtonsoft.Json;

namespace Landevio.eBinder.Models
{
    /// <summary>
    /// Response received when sending a GetUsersForRole request
    /// </summary>
    public class ResponseGetUsersForRole : ResponseBase
    {
        /// <summary>
        /// Container for users assigned (and potentially assigned) to a role
        /// </summary>
        [JsonProperty("users")]
        public UserToRoleMembershipModel Users { get; set; }

        /// <summary>
        /// Role in question
        /// </summary>
        [JsonProperty("role")]
        public RoleModel Role { get; set; }
    }

    /// <summary>
    /// Container for users assigned (and potentially assigned) to a role
    /// </summary>
    public class UserToRoleMembershipModel
    {
        /// <summary>
        /// Users currently assigned for the role
        /// </summary>
        [JsonProperty("current")]
        public List<UserSummaryModel> CurrentMembers { get; set; }

        /// <summary>
        /// Users potentially assigned for the role
        /// </summary>
        [JsonProperty("potential")]
        public List<UserSummaryModel> PotentialMembers { get; set; }
    }


    /// <summary>
    /// Information about a user that is returned when requesting user to role membership for a role
    /// </summary>  
    public class UserSummaryModel
    {
        /// <summary>
        /// User email.
        /// </summary>
        [JsonProperty("email")]
        public string Email { get; set; }

        /// <summary>
        /// User Id.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// User name.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }
    }

}
