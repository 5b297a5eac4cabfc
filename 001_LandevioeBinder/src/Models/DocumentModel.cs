using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Landevio.eBinder.Models
{
    /// <summary>
    /// A single entry in a document's version list.
    /// </summary>
    public class DocumentVersion
    {
        [JsonProperty("number")]
        public int Number { get; set; }

        [JsonProperty("fileExt")]
        public string FileExt { get; set; }

        [JsonProperty("comment")]
        public string Comment { get; set; }
    }

    /// <summary>
    /// One element of a path, identified by id, name, path and type.
    /// </summary>
    public class PathElement
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("path")]
        public string Path { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }
    }

    /// <summary>
    /// Document metadata as read from the service.
    /// </summary>
    public class DocumentModel
    {
        public DocumentModel()
        {
            // Starts out empty, so Lineage is not null when the JSON leaves it out.
            Lineage = new List<string>();
        }

        /// <summary>
        /// Document ID
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Version of the document
        /// </summary>
        [JsonProperty("version")]
        public int Version { get; set; }

        /// <summary>
        /// File Count of pages in the document
        /// </summary>
        [JsonProperty("pageCount")]
        public int PageCount { get; set; }

        /// <summary>
        /// Current team the user is on
        /// </summary>
        [JsonProperty("teamId")]
        public string TeamId { get; set; }

        /// <summary>
        /// Current binder the user is on
        /// </summary>
        [JsonProperty("binderId")]
        public string BinderId { get; set; }

        /// <summary>
        /// Current folder or binder the user is on
        /// </summary>
        [JsonProperty("folderId")]
        public string FolderId { get; set; }

        /// <summary>
        /// A bool can never be null, so this setting has no effect when writing; a JSON null read
        /// into it would raise an error.
        /// </summary>
        [JsonProperty("isBrokenShortcut", NullValueHandling = NullValueHandling.Ignore)]
        public bool IsBrokenShortcut { get; set; }

        [JsonProperty("hasPii")]
        public bool HasPII { get; set; }

        /// <summary>
        /// Is latest version of document
        /// </summary>
        [JsonProperty("isLatestVersion")]
        public bool IsLatestVersion { get; set; }

        /// <summary>
        /// Canonical path without names
        /// </summary>
        [JsonProperty("pathCanonical")]
        public string PathCanonical { get; set; }

        /// <summary>
        /// List of ids
        /// </summary>
        [JsonProperty("lineage")]
        public List<string> Lineage { get; set; }

        /// <summary>
        /// Count of pending task that the logged user is assigned
        /// </summary>
        [JsonProperty("pendingTasksCount")]
        public int PendingTasksCount { get; set; }

        /// <summary>
        /// Count of pending signature request that a user has pending
        /// </summary>
        [JsonProperty("requestedSignaturesCount")]
        public int RequestedSignaturesCount { get; set; }

        /// <summary>
        /// Timestamp when document was created
        /// </summary>
        [JsonProperty("createdAt")]
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// Timestamp when document was updated
        /// </summary>
        [JsonProperty("updatedAt")]
        public DateTime UpdatedAt { get; set; }

        /// <summary>
        /// Is the document in process of being converter or has it been converted
        /// </summary>
        [JsonProperty("conversionStatus")]
        public string ConversionStatus { get; set; }

        /// <summary>
        /// Where was the document imported from
        /// </summary>
        [JsonProperty("importedVia")]
        public string ImportedVia { get; set; }

        [JsonProperty("subType")]
        public string SubType { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("ext")]
        public string Ext { get; set; }

        [JsonProperty("rawFilename")]
        public string RawFilename { get; set; }

        /// <summary>
        /// Null when the JSON has no versions member, since no default is set.
        /// </summary>
        [JsonProperty("versions")]
        public DocumentVersion[] Versions { get; set; }

        /// <summary>
        /// Shares the FileAttributes type with ContainerModel, whose Size is an int.
        /// </summary>
        [JsonProperty("file")]
        public FileAttributes File { get; set; }

        /// <summary>
        /// Nullable, so a missing or null value stays null rather than becoming DateTime.MinValue.
        /// </summary>
        [JsonProperty("dateAttachmentUploaded")]
        public DateTime? DateAttachmentUploaded { get; set; }

        [JsonProperty("expirationDate")]
        public DateTime? ExpirationDate { get; set; }
    }
}
