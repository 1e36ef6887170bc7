using Newtonsoft.Json;

namespace bridaNia.Api.Models
{
    /// <summary>
    /// Does this order have this result in it
    /// </summary>
    public class TmOrderContainsHashQuery
    {
        /// <summary>
        /// JSON keys match TmGetTestsForOrder exactly, so either payload deserialises into the
        /// other.
        /// </summary>
        [JsonProperty("orderNumber")]
        public string orderNumber { get; set; }

        [JsonProperty("uuid")]
        public string UUID { get; set; }
    }
}
