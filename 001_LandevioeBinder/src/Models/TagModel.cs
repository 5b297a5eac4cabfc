using System;
using Newtonsoft.Json;

namespace Landevio.eBinder.Models
{
    /// <summary>
    /// A tag that can be applied to a report
    /// </summary>
    public class TagModel
    {
        /// <summary>
        /// Unique id of the Tag
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Tag name
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Tag description, if any
        /// </summary>
        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// Indicates whether the tag is included in reports
        /// </summary>
        [JsonProperty("includeInReports")]
        public bool IncludeInReports { get; set; }

        /// <summary>
        /// Datetime when created on eBinder
        /// </summary>
        [JsonProperty("createdAt")]
        public DateTime? CreatedAt { get; set; }

        /// <summary>
        /// Datetime when updated on eBinder
        /// </summary>
        [JsonProperty("updatedAt")]
        public DateTime? UpdatedAt { get; set; }
        
        /// <summary>
        /// Who created this tag.
        /// </summary>
        [JsonProperty("createdBy")]
        public string CreatedBy { get; set; }

        /// <summary>
        /// Who updated this tag.
        /// </summary>
        [JsonProperty("updatedBy")]
        public string UpdatedBy { get; set; }
    }
}
