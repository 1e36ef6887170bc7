/*
 * Carries a registration request with name, email, registration code and password, all defaulting
 * to empty strings rather than null.
 */
using Newtonsoft.Json;

namespace bridaNia.Api.Models
{
    public class DtoUserRegister
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; } = "";

        [JsonProperty(PropertyName = "email")]
        public string Email { get; set; } = "";

        [JsonProperty(PropertyName = "regAuth")]
        public string RegAuth { get; set; } = "";

        [JsonProperty(PropertyName = "pwd")]
        public string Pwd { get; set; } = "";
    }
}
