/*
 * Carries an error body: an optional Payment object plus a single commonError string.
 */
using Newtonsoft.Json;

namespace PeachModels.Models
{
    public class Errors
    {
        [JsonProperty("Payment")]
        public Payment Payment { get; set; }

        [JsonProperty("commonError")]
        public string CommonError { get; set; }
    }
}
