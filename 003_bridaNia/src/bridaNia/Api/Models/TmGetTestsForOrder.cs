using Newtonsoft.Json;

namespace bridaNia.Api.Models
{
    /// <summary>
    /// Get the barcodes assigned for an order (assuming it's a 2+ test order)
    /// </summary>
    public class TmGetTestsForOrder
    {
        /// <summary>
        /// The property name is lower-case unlike the rest, but the JSON key is set explicitly, so
        /// renaming the property does not change the wire format.
        /// </summary>
        [JsonProperty("orderNumber")]
        public string orderNumber { get; set; }

        [JsonProperty("uuid")]
        public string UUID { get; set; }
    }
}
