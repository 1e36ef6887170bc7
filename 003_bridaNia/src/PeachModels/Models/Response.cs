/*
 * Holds a payment id and url together with the Payment and Customer returned with them.
 */
using Newtonsoft.Json;

namespace PeachModels.Models
{
    public class Response
    {
        [JsonProperty("paymentId")]
        public string PaymentId { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonProperty("Payment")]
        public Payment Payment { get; set; }

        [JsonProperty("Customer")]
        public Customer Customer { get; set; }
    }
}
