using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace bridaNia.Api.Models
{
    /// <summary>
    /// Additional fields needed for a doctor (still a user though)
    /// PCR - allow configuration of locations, or to just say anywhere in country i.e. null (good for testing new locations for opps and demo testing)
    /// Flags: enhanceddoctor, clinicdoctor,
    /// </summary>
    public class DoctorsProfile
    {
        /// <summary>
        /// Starts as an empty list so callers can append without a null check.
        /// </summary>
        [JsonProperty("meta")]
        public List<Meta> Meta { get; set; } = new List<Meta>();

        [JsonProperty(PropertyName = "typeOfDoctor")]
        public string TypeOfDoctor { get; set; } = "";

        [JsonProperty(PropertyName = "uoid")]
        public string UOID { get; set; } = "";

        [JsonProperty(PropertyName = "qualifications")]
        public string Qualifications { get; set; } = "";

        [JsonProperty(PropertyName = "bio")]
        public string Bio { get; set; } = "";

        /// <summary>
        /// Not nullable; an unset value reads as year 1.
        /// </summary>
        [JsonProperty(PropertyName = "dtUtcCreated")]
        public DateTimeOffset DtUtcCreated { get; set; }

        [JsonProperty(PropertyName = "dtUtcModified")]
        public DateTimeOffset DtUtcModified { get; set; }
    }
}
