/*
 * JSON body pairing a uuid with an appVersion string, which defaults to "1.0" when never set.
 */
using Newtonsoft.Json;

namespace bridaNia.Api.Models
{
    public class DtoAppVersionUpdate
    {
        [JsonProperty(PropertyName = "uuid")]
        public string UUID { get; set; }

        [JsonProperty(PropertyName = "appVersion")]
        public string AppVersion { get; set; } = "1.0";
    }
}
