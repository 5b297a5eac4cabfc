using System.Collections.Generic;
using Newtonsoft.Json;

namespace Landevio.eBinder.Models
{
    /// <summary>
    /// Response received when requesting a Folder Structure upload
    /// </summary>
    public class ResponseUploadFolderStructure : ResponseBase
    {
        /// <summary>
        /// Uploaded folder/binders information
        /// </summary>
        [JsonProperty("tree")]
        public List<ContainerModel> Tree { get; set; }
    }
}
