using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace bridaNia.Api.Models
{
    /// <summary>
    /// Header entry for a medical profile
    /// </summary>
    public class MedicalProfile
    {
        [JsonProperty("uuid")]
        public string UUID { get; set; } // container UUID (Unique user ID of the patient)

        [JsonProperty(PropertyName = "mpqr")]
        public string MPQR { get; set; } = ""; // Un-encrypted MP barcode e.g. P-45-123463-3m

        /// <summary>
        /// Blob is (or is supposed to be) AES crypted. Probably unapproved short forms to medical profile fields flow through here.
        /// ALL of it is encrypted at the REST api level before posting to the doc (and decrypted as it comes back from doc to rest api) - any middle tier crypting
        /// should be directed via the subscriber or some such mechanism as a filter on the very normal chat messaging since this is how
        /// it is done in the 'OG' systems.
        /// </summary>
        [JsonProperty(PropertyName = "profile")]
        public List<ProfileContent> Profile { get; set; } = new List<ProfileContent>();

        /// <summary>
        /// Defaults to false, so a profile is private unless the JSON says otherwise.
        /// </summary>
        [JsonProperty(PropertyName = "isPublic")]
        public bool IsPublic { get; set; }

        /// <summary>
        /// Not nullable; an unset value reads as year 1.
        /// </summary>
        [JsonProperty(PropertyName = "dtUtcCreated")]
        public DateTimeOffset DtUtcCreated { get; set; }

        [JsonProperty(PropertyName = "dtUtcModified")]
        public DateTimeOffset DtUtcModified { get; set; }

        /// <summary>
        /// Starts as an empty list so callers can append without a null check.
        /// </summary>
        [JsonProperty("meta")]
        public List<Meta> Meta { get; set; } = new List<Meta>();

        // used mainly to determine if we need to update the GX cache
        [JsonProperty("ticks")] //-1 = ignore
        public long Ticks { get; set; } = -1;
    }
}
