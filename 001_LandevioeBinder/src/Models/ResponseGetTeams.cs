using System.Collections.Generic;
using Newtonsoft.Json;

namespace Landevio.eBinder.Models
{
    /// <summary>
    /// Response received when sending GetTeams request
    /// </summary>
    public class ResponseGetTeams : ResponseBase
    {
        /// <summary>
        /// Teams returned by the call; the list starts empty when the reply omits "teams".
        /// </summary>
        [JsonProperty("teams")]
        public List<TeamModel> Teams { get; set; }
        
        /// <summary>
        /// Starts with an empty list so callers never see a null Teams unless the reply sends an
        /// explicit null.
        /// </summary>
        public ResponseGetTeams()
        {
            Teams = new List<TeamModel>();
        }
    }

}
