using System;
using Newtonsoft.Json;

namespace Landevio.eBinder.Models
{
    /// <summary>
    /// Matching object to Enterprise Role Model
    /// </summary>
    public class RoleUserAccessModel
    {
        /// <summary>
        /// The id of the instance
        /// </summary>  
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// The role id associated with the instance
        /// </summary>  
        [JsonProperty("roleId")]
        public string RoleId { get; set; }

        /// <summary>
        /// The user id associated with the instance
        /// </summary>  
        [JsonProperty("userId")]
        public string UserId { get; set; }

        /// <summary>
        /// The type of the instance
        /// </summary>  
        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// When the instance was created
        /// </summary>  
        [JsonProperty("createdAt")]
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// When the instance was updated
        /// </summary>  
        [JsonProperty("updatedAt")]
        public DateTime UpdatedAt { get; set; }

        /// <summary>
        /// Who created the instance
        /// </summary>  
        [JsonProperty("createdBy")]
        public string CreatedBy { get; set; }

        /// <summary>
        /// Who updated the instance
        /// </summary>  
        [JsonProperty("updatedBy")]
        public string UpdatedBy { get; set; }

        /// <summary>
        /// The team id associated with the instance
        /// </summary>  
        [JsonProperty("teamId")]
        public string TeamId { get; set; }

        /// <summary>
        /// When the access starts
        /// </summary>  
        public DateTime Start { get; set; }

        /// <summary>
        /// When the access ends
        /// </summary>  
        [JsonProperty("end")]
        public DateTime End { get; set; }

        /// <summary>
        /// The role associated with the instance
        /// </summary>       
        [JsonProperty("role")]
        public RoleModel Role { get; set; }
    }
}
