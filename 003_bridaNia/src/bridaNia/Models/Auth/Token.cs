/*
 * Pairs a short token string, serialized as "ut" and defaulting to empty, with its expiry time.
 */
using System;
using Newtonsoft.Json;

namespace bridaNia.Models.Auth
{
    public class Token
    {
        [JsonProperty(PropertyName = "ut")]
        public string UT { get; set; } = "";

        [JsonProperty(PropertyName = "expiry")]
        public DateTime Expiry { get; set; }
    }
}
