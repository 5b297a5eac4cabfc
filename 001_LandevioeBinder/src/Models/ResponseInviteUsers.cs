using System.Collections.Generic;
using Newtonsoft.Json;

namespace Landevio.eBinder.Models
{
    /// <summary>
    /// Response received when sending request to InviteUsers
    /// </summary>
    public class ResponseInviteUsers : ResponseBase
    {
        /// <summary>
        /// All Users in the system
        /// </summary>
        [JsonProperty("users")]
        public List<UserModel> Users { get; set; }
    }

}
