/*
 * Top-level reply wrapper: a status and message string plus optional response, request and errors
 * objects, any of which may be null.
 */
using Newtonsoft.Json;

namespace PeachModels.Models
{
    public class ResponseRoot
    {
        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("response")]
        public Response Response { get; set; }

        [JsonProperty("request")]
        public Request Request { get; set; }

        [JsonProperty("errors")]
        public Errors Errors { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }
    }
}
