/*
 * Holds the customer's name, email and mobile number as plain strings under camel-case JSON keys,
 * all null unless set.
 */
using Newtonsoft.Json;

namespace PeachModels.Models
{
    public class Customer
    {
        [JsonProperty("givenName")]
        public string GivenName { get; set; }

        [JsonProperty("surname")]
        public string Surname { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("mobile")]
        public string Mobile { get; set; }
    }
}
