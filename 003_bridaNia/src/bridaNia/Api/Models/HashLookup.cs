/*
 * JSON record linking a hashID to new and old string values plus uuid and parentUUID; every string
 * defaults to empty rather than null.
 */
using Newtonsoft.Json;
using System;

namespace bridaNia.Api.Models
{
    public class HashLookup
    {
        [JsonProperty("hashID")]
        public string HashID { get; set; } = "";

        [JsonProperty("new")]
        public string New { get; set; } = "";

        [JsonProperty("old")]
        public string Old { get; set; } = "";

        [JsonProperty("uuid")]
        public string UUID { get; set; } = "";

        [JsonProperty("parentUUID")]
        public string ParentUUID { get; set; } = "";

        /// <summary>
        /// Has no initialiser, so when the JSON omits dtUtc it keeps DateTimeOffset's default
        /// value.
        /// </summary>
        [JsonProperty("dtUtc")]
        public DateTimeOffset DTUTC { get; set; }
    }
}
