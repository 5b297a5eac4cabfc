using System.Collections.Generic;
using Newtonsoft.Json;

namespace Landevio.eBinder.Models
{
    /// <summary>
    /// Response received when sending request to GetUsers
    /// </summary>
    public class ResponseGetUsers : ResponseBase
    {
        /// <summary>
        /// All Users in the system
        /// </summary>
        [JsonProperty("items")]
        public List<UserModel> Items { get; set; }
 
        /// <summary>
        /// Total of all users
        /// </summary>
        [JsonProperty("recordCount")]
        public int RecordCount { get; set; }

        /// <summary>
        /// Total pages for users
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

}
