/*
 * Smaller JSON shape with a result's hash, outcome, appointment type, order number and barcode,
 * every field defaulting to empty string.
 */
using Newtonsoft.Json;

namespace bridaNia.Api.Models
{
    /// <summary>
    /// A minimal PCR Test result for an individual
    /// </summary>
    public class TestResultMin
    {
        /// <summary>
        /// Uses the same hash JSON name as TestResult.Hash; nothing in this class converts between
        /// the two.
        /// </summary>
        [JsonProperty(PropertyName = "hash")]
        public string Hash { get; set; } = "";

        [JsonProperty(PropertyName = "result")]
        public string Result { get; set; } = "";

        [JsonProperty(PropertyName = "appointmentType")]
        public string AppointmentType { get; set; } = "";

        [JsonProperty(PropertyName = "orderNumber")]
        public string OrderNumber { get; set; } = "";

        [JsonProperty(PropertyName = "barcode")]
        public string Barcode { get; set; } = "";
    }
}
