/*
 * JSON body holding an order number and a reference, both empty rather than null by default.
 */
using Newtonsoft.Json;

namespace bridaNia.Api.Models
{
    public class TmOrderOrReferenceValidation
    {
        [JsonProperty("orderNumber")]
        public string orderNumber { get; set; } = "";

        [JsonProperty("reference")]
        public string Reference { get; set; } = "";
    }
}
