using Newtonsoft.Json;

namespace bridaNia.Api.Models
{
    /// <summary>
    /// The data we need to allow short form barcode validation
    /// </summary>
    public class TmManualBarcodeQuery
    {
        /// <summary>
        /// All four fields default to empty strings, so an omitted one is sent as "" rather than
        /// left out.
        /// </summary>
        [JsonProperty("firstName")]
        public string FirstName { get; set; } = "";

        [JsonProperty("lastName")]
        public string LastName { get; set; } = "";

        [JsonProperty("dateOfBirth")]
        public string DateOfBirth { get; set; } = "";

        [JsonProperty("orderNumber")]
        public string OrderNumber { get; set; } = "";
    }
}
