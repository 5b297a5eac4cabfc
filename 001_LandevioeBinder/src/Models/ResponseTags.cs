/*
 * Tag responses: creating one returns a single tag, and listing returns tags in a list that starts
 * empty.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Landevio.eBinder.Models
{
    public class ResponseCreateTag : ResponseBase
    {
        [JsonProperty("tag")]
        public TagModel Tag { get; set; }
    }

    public class ResponseGetTags : ResponseBase
    {
        public ResponseGetTags()
        {
            Tags = new List<TagModel>();
        }

        [JsonProperty("tags")]
        public List<TagModel> Tags { get; set; }
    }
}
