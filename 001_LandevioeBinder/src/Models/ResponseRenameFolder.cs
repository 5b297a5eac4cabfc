using System.Collections.Generic;
using Newtonsoft.Json;

namespace Landevio.eBinder.Models
{
    /// <summary>
    /// Response received when sending request to RenameFolder
    /// </summary>
    public class ResponseRenameFolder : ResponseBase
    {
        /// <summary>
        /// All Folders in the system
        /// </summary>
        [JsonProperty("folders")]
        public List<ContainerModel> Folders { get; set; }
    }

}
