/*
 * Tag assignment response whose result holds only the count read from updatedCount.
 */
using Newtonsoft.Json;

namespace Landevio.eBinder.Models
{
    public class ResponseAssignTagsToDocument : ResponseBase
    {
        [JsonProperty("result")]
        public ResultObject Result { get; set; }
    }

    public class ResultObject
    {
        [JsonProperty("updatedCount")]
        public int UpdatedCount { get; set; }
    }
}
