using System.Collections.Generic;
using Newtonsoft.Json;

namespace Landevio.eBinder.Models
{
    /// <summary>
    /// Response received when sending GetBinders request
    /// </summary>
    public class ResponseGetBinders : ResponseBase
    {
        /// <summary>
        /// Binders returned by the call; the list starts empty, so a reply without "binders" still
        /// gives an empty list instead of null.
        /// </summary>
        [JsonProperty("binders")]
        public List<ContainerModel> Binders { get; set; }

        /// <summary>
        /// Initialize the binders list
        /// </summary>
        public ResponseGetBinders()
        {
            // Starts with an empty list so callers can enumerate without a null check when the
            // reply omits the key.
            Binders = new List<ContainerModel>();
        }
    }

}
