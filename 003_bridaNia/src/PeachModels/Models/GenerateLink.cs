/*
 * Bundles Authentication, Payment and Customer under capitalised JSON keys; none is initialised,
 * so each stays null unless the caller sets it.
 */
using Newtonsoft.Json;

namespace PeachModels.Models
{
    public class GenerateLink
    {
        [JsonProperty("Authentication")]
        public Authentication Authentication { get; set; }

        [JsonProperty("Payment")]
        public Payment Payment { get; set; }

        [JsonProperty("Customer")]
        public Customer Customer { get; set; }
    }
}
