/*
 * Adds an emailBillingBcc string to Doctor, defaulting to empty rather than null.
 */
using bridaNia.Api.Models;
using Newtonsoft.Json;

namespace PeachModels.Models
{
    public class DoctorBilling : Doctor
    {
        [JsonProperty("emailBillingBcc")]
        public string EmailBillingBcc { get; set; } = "";
    }
}
