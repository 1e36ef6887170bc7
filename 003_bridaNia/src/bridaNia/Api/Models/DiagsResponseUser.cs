/*
 * Describes a user as reported in a diagnostics reply, with profile type, identity, device and
 * region fields plus registration, last-login and last-update timestamps. String fields default to
 * literal values rather than null.
 */
using System;

using Newtonsoft.Json;

namespace bridaNia.Api.Models
{
    public class DiagsResponseUser
    {
        [JsonProperty("uuid")]
        public string UUID { get; set; }

        [JsonProperty("profileType")]
        public ProfileType ProfileType { get; set; }

        /// <summary>
        /// Kept as text, with no date parsing applied here.
        /// </summary>
        [JsonProperty("dateOfBirthString")]
        public string DateOfBirthString { get; set; }

        /// <summary>
        /// Empty when the profile has no parent UUID.
        /// </summary>
        [JsonProperty("parentUUID")]
        public string ParentUUID { get; set; } = "";

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; } = "";

        [JsonProperty(PropertyName = "surname")]
        public string Surname { get; set; } = "";

        [JsonProperty(PropertyName = "email")]
        public string Email { get; set; } = "";

        /// <summary>
        /// Property name is lower-case mobileType; it defaults to "iOS", with AppVersion "1.0" and
        /// Region "UK".
        /// </summary>
        [JsonProperty(PropertyName = "mobileType")]
        public string mobileType { get; set; } = "iOS";

        [JsonProperty(PropertyName = "appVersion")]
        public string AppVersion { get; set; } = "1.0";

        [JsonProperty(PropertyName = "region")]
        public string Region { get; set; } = "UK";

        /// <summary>
        /// The only nullable string here, so it may be absent.
        /// </summary>
        [JsonProperty(PropertyName = "hash")]
        public string? Hash { get; set; }

        [JsonProperty(PropertyName = "dtUtcRegistered")]
        public DateTimeOffset DtUtcRegistered { get; set; }

        [JsonProperty(PropertyName = "dtUtcLastLogin")]
        public DateTimeOffset DtUtcLastLogin { get; set; }

        [JsonProperty(PropertyName = "dtUtcLastUpdated")]
        public DateTimeOffset DtUtcLastUpdated { get; set; }

        /// <summary>
        /// Defaults to "FAIL", so a user never marked otherwise reports that value.
        /// </summary>
        [JsonProperty(PropertyName = "validation")]
        public string Validation { get; set; } = "FAIL";
    }
}
