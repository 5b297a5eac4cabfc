/*
 * Maps a container entry returned by the service. Entries nest: Items holds child entries of the
 * same type, so a whole hierarchy deserializes in one pass. File carries an attached file's md5
 * and size in FileAttributes, which DocumentModel reuses.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Landevio.eBinder.Models
{
    public class ContainerModel
    {
        public ContainerModel()
        {
            // Lineage and Items start empty, so a node whose JSON lacks these keys still has
            // usable collections; an explicit JSON null replaces them with null.
            Lineage = new string[0];
            Items = new List<ContainerModel>();
        }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("rawFilename")]
        public string RawFilename { get; set; }

        [JsonProperty("version")]
        public int Version { get; set; }

        [JsonProperty("isLatestVersion")]
        public bool IsLatestVersion { get; set; }

        [JsonProperty("ext")]
        public string Ext { get; set; }

        /// <summary>
        /// Both timestamps are non-nullable, so a missing key leaves DateTime.MinValue.
        /// </summary>
        [JsonProperty("createdAt")]
        public System.DateTime CreatedAt { get; set; }

        [JsonProperty("updatedAt")]
        public System.DateTime UpdatedAt { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("subtype")]
        public string SubType { get; set; }

        [JsonProperty("teamId")]
        public string TeamId { get; set; }

        [JsonProperty("binderId")]
        public string BinderId { get; set; }

        [JsonProperty("path")]
        public string Path { get; set; }

        [JsonProperty("lineage")]
        public string[] Lineage { get; set; }

        [JsonProperty("items")]
        public List<ContainerModel> Items { get; set; }

        [JsonProperty("file")]
        public FileAttributes File { get; set; }

    }

    public class FileAttributes
    {
        [JsonProperty("md5")]
        public string Md5 { get; set; }

        /// <summary>
        /// Size is a 32-bit int here, while FileModel.Size is a long.
        /// </summary>
        [JsonProperty("size")]
        public int Size { get; set; }
    }
}
