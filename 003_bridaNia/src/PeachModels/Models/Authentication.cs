/*
 * Holds the sign-in fields sent as userid, password and entityid; each has a non-empty literal
 * default that is serialized unless replaced.
 */
using Newtonsoft.Json;

namespace PeachModels.Models
{
    public class Authentication
    {
        [JsonProperty("userid")]
        public string UserId { get; set; } = "YOUR_USER_ID";

        [JsonProperty("password")]
        public string Password { get; set; } = "YOUR_PASSWORD";

        [JsonProperty("entityid")]
        public string EntityId { get; set; } = "YOUR_ENTITY_ID";
    }
}
