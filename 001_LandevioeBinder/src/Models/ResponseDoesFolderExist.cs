/*
 * Holds an existence check reply: the shared ResponseBase fields, plus an exists flag and a
 * folder.
 */
using Newtonsoft.Json;

namespace Landevio.eBinder.Models
{
    public class ResponseDoesFolderExist : ResponseBase
    {

        [JsonProperty("exists")]
        public bool Exists { get; set; }

        [JsonProperty("Folder")]
        public ContainerModel Folder { get; set; }

    }
}
