using System;
using Newtonsoft.Json;

namespace Landevio.eBinder.Models
{
    /// <summary>
    /// Roles created on eBinder that can be assigned to users
    /// </summary>
    public class RoleModel : ICloneable
    {
        /// <summary>
        ///     Unique id of the Role
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        ///     Name of the role
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        ///     Team Id that it belongs to
        /// </summary>
        [JsonProperty("teamId")]
        public string TeamId { get; set; }

        /// <summary>
        ///     Type string
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        ///     Datetime when created on eBinder
        /// </summary>
        [JsonProperty("createdAt")]
        public DateTime? CreatedAt { get; set; }

        /// <summary>
        ///     Datetime when updated on eBinder
        /// </summary>
        [JsonProperty("updatedAt")]
        public DateTime? UpdatedAt { get; set; }

        /// <summary>
        /// Indicates whether this is an admin role.
        /// </summary>
        [JsonProperty("isAdminRole")]
        public bool IsAdminRole { get; set; }

        /// <summary>
        /// Indicates whether this is a hidden role.
        /// </summary>
        [JsonProperty("isHiddenRole")]
        public bool IsHiddenRole { get;set; }

        /// <summary>
        ///     Creates a shallow copy of the object
        /// </summary>
        /// <returns>Cloned object</returns>
        public object Clone()
        {
            // Shallow copy; all members are strings, nullable dates or bools, so the copy shares
            // no mutable state with the original.
            return (RoleModel) MemberwiseClone();
        }
    }
}
