/*
 * Holds an existence check reply: the shared ResponseBase fields, plus an exists flag and a
 * binder.
 */
using Newtonsoft.Json;

namespace Landevio.eBinder.Models
{
    public class ResponseDoesBinderExist : ResponseBase
    {
        [JsonProperty("exists")]
        public bool Exists { get; set; }

        [JsonProperty("binder")]
        public ContainerModel Binder { get; set; }
    }
}
