using Newtonsoft.Json;
using System;

namespace bridaNia.Api.Models
{
    //a single one of these goes in each slot of the userDoctor.addresses?userUOID=blahblahblah db array as a UID is set for the owner of this address
    public class Address
    {
        /// <summary>
        /// Starts as Undefined until the JSON gives a type.
        /// </summary>
        [JsonProperty("type")]
        public AddressType Type { get; set; } = AddressType.Undefined;

        /// <summary>
        /// Defaults to false, so an address only counts as primary when the JSON says so.
        /// </summary>
        [JsonProperty("isPrimary")]
        public bool IsPrimary { get; set; } = false;

        /// <summary>
        /// Street lines have no default and are null when absent, unlike the other text fields,
        /// which start empty.
        /// </summary>
        [JsonProperty("street1")]
        public string Street1 { get; set; }

        [JsonProperty("street2")]
        public string Street2 { get; set; }

        [JsonProperty(PropertyName = "stateProvince")]
        public string StateProvince { get; set; } = "";

        [JsonProperty(PropertyName = "city")]
        public string City { get; set; } = "";

        [JsonProperty(PropertyName = "zipAreaCode")]
        public string ZipAreaCode { get; set; } = "";

        //multiple selection list to previously provided country list
        [JsonProperty(PropertyName = "country")]
        public string Country { get; set; } = "";

        // filled in by next.js on entry
        [JsonProperty(PropertyName = "countryIso")]
        public string CountryISO { get; set; } = "";

        /// <summary>
        /// The W3W address (not really a full address, but normally enough if there is only one of a given type
        /// </summary>
        [JsonProperty(PropertyName = "w3w")]
        public string W3W { get; set; }

        /// <summary>
        /// Lat and long if we ever get round to it - should we be using a different coordinate system, or should we pull the streetview images as well?
        /// </summary>
        [JsonProperty(PropertyName = "lat")]
        public double Lat { get; set; } = 0;

        /// <summary>
        /// Lat and long if we ever get round to it - should we be using a different coordinate system, or should we pull the streetview images as well?
        /// </summary>
        [JsonProperty(PropertyName = "lon")]
        public double Lon { get; set; } = 0;

        /// <summary>
        /// Overall record date
        /// </summary>
        [JsonProperty(PropertyName = "dtUtcUpdated")]
        public DateTimeOffset DtUtcUpdated { get; set; }
    }
}
