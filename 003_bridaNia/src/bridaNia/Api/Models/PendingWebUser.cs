/*
 * Defines a pending web user, with a profile, email and registration code, and a list of
 * registration codes.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

namespace bridaNia.Api.Models
{
    public class PendingWebUser
    {
        /// <summary>
        /// Defaults to WebProfile.Support when no profile is given.
        /// </summary>
        [JsonProperty("profile")]
        public WebProfile Profile { get; set; } = WebProfile.Support;

        [JsonProperty(PropertyName = "email")]
        public string Email { get; set; } = "";

        [JsonProperty(PropertyName = "regAuth")]
        public string RegAuth { get; set; } = "";
    }

    /// <summary>
    /// Codes starts as an empty list, so adding needs no null check.
    /// </summary>
    public class WebRegCodes
    {
        [JsonProperty(PropertyName = "codes")]
        public List<string> Codes { get; set; } = new List<string>();
    }
}
