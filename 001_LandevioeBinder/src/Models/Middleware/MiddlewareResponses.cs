using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Landevio.eBinder.Models.Middleware
{
    /// <summary>
    /// Reply of the middleware study startup route; the study's fields are kept in Data.
    /// </summary>
    public class ResponseStudyStartup : ResponseBase
    {
        [JsonExtensionData]
        public IDictionary<string, JToken> Data { get; set; }
    }

    /// <summary>
    /// Reply of the middleware role management route; its fields are kept in Data.
    /// </summary>
    public class ResponseRoleManagement : ResponseBase
    {
        [JsonExtensionData]
        public IDictionary<string, JToken> Data { get; set; }
    }

    /// <summary>
    /// Reply of a study document upload; the document's fields are kept in Data.
    /// </summary>
    public class ResponseStudyDocument : ResponseBase
    {
        [JsonExtensionData]
        public IDictionary<string, JToken> Data { get; set; }
    }
}
