using System.Collections.Generic;
using Newtonsoft.Json;

namespace Landevio.eBinder.Models
{
    /// <summary>
    /// Response received when sending GetTemplates request
    /// </summary>
    public class ResponseGetTemplates : ResponseBase
    {
        /// <summary>
        /// Templates returned by the call; the list starts empty, so a reply without "templates"
        /// still gives an empty list.
        /// </summary>
        [JsonProperty("templates")]
        public List<TemplateModel> Templates { get; set; }

        /// <summary>
        /// Initialize the templates array
        /// </summary>
        public ResponseGetTemplates()
        {
            // Starts with an empty list so callers can enumerate it without a null check.
            Templates = new List<TemplateModel>();
        }
    }

}
