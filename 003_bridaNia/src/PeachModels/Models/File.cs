/*
 * Pairs a file name with its contents, both kept as plain strings.
 */
using Newtonsoft.Json;

namespace PeachModels.Models
{
    public class File
    {
        [JsonProperty("fileName")]
        public string FileName { get; set; }

        [JsonProperty("fileData")]
        public string FileData { get; set; }
    }
}
