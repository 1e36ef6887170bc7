/*
 * Mirrors the echoed request: payment, customer and event, each null when absent.
 */
using Newtonsoft.Json;

namespace PeachModels.Models
{
    public class Request
    {
        [JsonProperty("Payment")]
        public Payment Payment { get; set; }

        [JsonProperty("Customer")]
        public Customer Customer { get; set; }

        [JsonProperty("Event")]
        public PeachEvent PeachEvent { get; set; }
    }
}
