/*
 * Maps a stored file reference: its id, MD5 string and a size held as a long.
 */
using Newtonsoft.Json;

namespace Landevio.eBinder.Models
{
    public class FileModel
    {
        [JsonProperty("fileId")]
        public string FileId { get; set; }

        [JsonProperty("md5")]
        public string MD5 { get; set; }

        [JsonProperty("size")]
        public long Size { get; set; }
    }
}
