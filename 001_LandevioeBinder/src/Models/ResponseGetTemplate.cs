using Newtonsoft.Json;

namespace Landevio.eBinder.Models
{

    /// <summary>
    /// Response received when sending a get template request
    /// </summary>
    public class ResponseGetTemplate : ResponseBase
    {
        /// <summary>
        /// The template that was requested
        /// </summary>
        [JsonProperty("template")]
        public TemplateModel Template { get; set; }

    }
}
