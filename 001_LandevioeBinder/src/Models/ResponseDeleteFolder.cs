/*
 * Folder deletion response: per-item errors, plus a result listing deleted folders and documents
 * as container entries, with counts of folders, documents and broken shortcuts.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Landevio.eBinder.Models
{
    public class ResponseDeleteFolder : ResponseBase
    {
        public ResponseDeleteFolder()
        {
            // Errors starts empty, so a response without the key still gives an empty list.
            Errors = new List<ErrorModel>();
        }

        [JsonProperty("errors")]
        public List<ErrorModel> Errors { get; set; }

        [JsonProperty("result")]
        public DeleteFolderResult Result { get; set; }
    }

    public class DeleteFolderResult
    {
        public DeleteFolderResult()
        {
            DeletedFolders = new List<ContainerModel>();
            DeletedDocuments = new List<ContainerModel>();
        }

        [JsonProperty("deletedFolders")]
        public List<ContainerModel> DeletedFolders { get; set; }

        [JsonProperty("deletedDocs")]
        public List<ContainerModel> DeletedDocuments { get; set; }

        [JsonProperty("folderDeleteCount")]
        public int FolderDeleteCount { get; set; }

        [JsonProperty("documentDeleteCount")]
        public int DocumentDeleteCount { get; set; }

        /// <summary>
        /// The JSON key is spelled brokenShotcuts; the mapping must keep that spelling to read the
        /// value.
        /// </summary>
        [JsonProperty("brokenShotcuts")]
        public int BrokenShortcuts { get; set; }
    }
}
