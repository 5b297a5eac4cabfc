using Newtonsoft.Json;

namespace Landevio.eBinder.Models
{
    /// <summary>
    /// Response received when requesting a folder create
    /// </summary>
    public class ResponseCreateFolder : ResponseBase
    {
        /// <summary>
        /// Folder that was created, read from the "folder" key.
        /// </summary>
        [JsonProperty("folder")]
        public ContainerModel Folder { get;set; }

    }
}
