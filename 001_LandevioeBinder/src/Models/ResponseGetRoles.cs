using System.Collections.Generic;
using Newtonsoft.Json;

namespace Landevio.eBinder.Models
{
    /// <summary>
    /// Response received when requesting to list all roles
    /// </summary>
    public class ResponseGetRoles : ResponseBase
    {
        /// <summary>
        /// All roles returned from GetRoles call
        /// </summary>
        [JsonProperty("roles")]
        public RolesResponse Roles { get; set; }

        /// <summary>
        /// Total of all roles
        /// </summary>
        [JsonProperty("recordCount")]
        public int RecordCount { get; set; }

        /// <summary>
        /// Total pages for roles
        /// </summary>
        public int PageCount { get; set; }

        /// <summary>
        /// Page size being used
        /// </summary>
        public int PageSize { get; set; }

        /// <summary>
        /// Page number being retrieved
        /// </summary>
        public int PageNumber { get; set; }
    }

    /// <summary>
    /// Contains the items from a get roles request
    /// </summary>
    public class RolesResponse
    {
        /// <summary>
        /// All roles returned from GetRoles call
        /// </summary>
        [JsonProperty("items")]
        public List<RoleModel> Items { get; set; }
    }

}
