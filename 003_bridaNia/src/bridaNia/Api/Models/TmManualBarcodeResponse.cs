/*
 * JSON response with a success flag, a newId and Data kept as a raw string, not parsed into an
 * object.
 */
using Newtonsoft.Json;

namespace bridaNia.Api.Models
{
    /// <summary>
    /// Testmetrics short form barcode response
    /// </summary>
    public class TmManualBarcodeResponse
    {
        [JsonProperty("success")]
        public bool Success { get; set; }

        [JsonProperty("newId")]
        public string NewID { get; set; }

        [JsonProperty("data")]
        public string Data { get; set; }
    }
}
