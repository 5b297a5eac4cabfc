using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Landevio.eBinder.Models
{
    /// <summary>
    /// Template model.  Use this to create a document from a template
    /// </summary>
    public class TemplateModel
    {
        /// <summary>
        /// When was the template updated?
        /// </summary>
        [JsonProperty("updatedAt")]
        public DateTime UpdatedAt { get; set; }

        /// <summary>
        /// When was the template created?
        /// </summary>
        [JsonProperty("createdAt")]
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// File object if response is not minified.  Use minified if you only plan to update the tags, attributes and other properties of a document
        /// </summary>
        [JsonProperty("file")]
        public FileModel File { get; set; }

        /// <summary>
        /// Filename of template
        /// </summary>
        [JsonProperty("filename")]
        public string FileName { get; set; }

        /// <summary>
        /// Title associated the the file name
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// The user identifier which created this template
        /// </summary>
        [JsonProperty("templateCreatedBy")]
        public string TemplateCreatedBy { get; set; }

        /// <summary>
        /// Who created this template
        /// </summary>
        [JsonProperty("createdBy")]
        public string CreatedBy { get; set; }

        /// <summary>
        /// The user identifier which updated this template
        /// </summary>
        [JsonProperty("templateUpdatedBy")]
        public string TemplateUpdatedBy { get; set; }

        /// <summary>
        /// Who updated this template
        /// </summary>
        [JsonProperty("updatedBy")]
        public string UpdatedBy { get; set; }

        /// <summary>
        /// What type of template? The type of which the associated file name is. eg. PDF
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// The tags from stage model to apply to the document
        /// </summary>
        [JsonProperty("tags")]
        public List<SimpleKeyValue> Tags { get; set; }

        /// <summary>
        /// Attributes to apply to the document
        /// </summary>
        [JsonProperty("attributes")]
        public List<SimpleKeyValue> Attributes { get; set; }

        /// <summary>
        /// Study numbers associated with the template
        /// </summary>
        [JsonProperty("studyNumbers")]
        public List<string> StudyNumbers { get; set; }

        /// <summary>
        /// Description about the document when it is created
        /// </summary>
        [JsonProperty("description")]
        public string Description { get; set; }
        
        /// <summary>
        /// ID for the template
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>  
        /// Template model.  Use this to create a document from a template  
        /// </summary>
        public TemplateModel()
        {
            // Only StudyNumbers starts as an empty list; Tags and Attributes stay null unless the
            // reply or the caller sets them.
            StudyNumbers = new List<string>();
        }
    }
}
