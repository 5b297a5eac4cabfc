using Newtonsoft.Json;

namespace Landevio.eBinder.Models
{
    /// <summary>
    /// Response received when sending create template request
    /// </summary>
    public class ResponseCreateTemplate : ResponseBase
    {
        /// <summary>
        /// Template that was created, read from the "template" key.
        /// </summary>
        [JsonProperty("template")]
        public TemplateModel Template { get; set; }
    }

}
