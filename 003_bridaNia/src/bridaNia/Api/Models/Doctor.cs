using Newtonsoft.Json;
using System;

namespace bridaNia.Api.Models
{
    /// <summary>
    /// Person entity from the perspective of patients (and admin users)
    /// </summary>
    public class Doctor
    {
        /// <summary>
        /// Only UUID has no default and is null when absent; the other text fields start empty.
        /// </summary>
        [JsonProperty("uuid")]
        public string UUID { get; set; }

        /// <summary>
        /// Starts as Undefined until a status is set.
        /// </summary>
        [JsonProperty("currentStatus")]
        public OnlineStatus CurrentStatus { get; set; } = OnlineStatus.Undefined;

        [JsonProperty("statusText")]
        public string StatusText { get; set; } = "";

        [JsonProperty("statusColour")]
        public string StatusColour { get; set; } = "";

        [JsonProperty(PropertyName = "statusMessage")]
        public string StatusMessage { get; set; } = "";

        [JsonProperty(PropertyName = "typeOfDoctor")]
        public string TypeOfDoctor { get; set; } = "";

        [JsonProperty(PropertyName = "qualifications")]
        public string Qualifications { get; set; } = "";

        [JsonProperty(PropertyName = "bio")]
        public string Bio { get; set; } = "";

        [JsonProperty(PropertyName = "userRef")]
        public string UserRef { get; set; } = "";

        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; } = "";

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; } = "";

        [JsonProperty(PropertyName = "surname")]
        public string Surname { get; set; } = "";

        [JsonProperty(PropertyName = "email")]
        public string Email { get; set; } = "";

        /// <summary>
        /// These three dates are not nullable and read as year 1, offset zero, when missing.
        /// </summary>
        [JsonProperty(PropertyName = "dtUtcRegistered")]
        public DateTimeOffset DtUtcRegistered { get; set; }

        [JsonProperty(PropertyName = "dtUtcLastLogin")]
        public DateTimeOffset DtUtcLastLogin { get; set; }

        [JsonProperty(PropertyName = "dtUtcLastUpdated")]
        public DateTimeOffset DtUtcLastUpdated { get; set; }

        /// <summary>
        /// anything that needs to be verified in back or front offices - number, but 07... preferred but offer +44 as an option
        /// the +xx is removed as part of normalisation and added during querying as needed
        /// </summary>
        [JsonProperty("mobileNumber")]
        public string MobileNumber { get; set; } = "";

        /// <summary>
        /// Defaults to empty rather than null.
        /// </summary>
        [JsonProperty(PropertyName = "avatar")]
        public string Avatar { get; set; } = "";

        /// <summary>
        /// Defaults to UK when the JSON omits region.
        /// </summary>
        [JsonProperty(PropertyName = "region")]
        public string Region { get; set; } = "UK";

        [JsonProperty(PropertyName = "pushToken")]
        public string PushToken { get; set; } = "";

        /// <summary>
        /// Access and refresh tokens are carried in this object, so they go out with every
        /// serialised copy of it.
        /// </summary>
        [JsonProperty(PropertyName = "accessToken")]
        public string AccessToken { get; set; } = "";

        [JsonProperty(PropertyName = "refreshToken")]
        public string RefreshToken { get; set; } = "";

        // used mainly to determine if we need to update the GX cache
        [JsonProperty("ticks")] // -1 = ignore
        public long Ticks { get; set; } = -1;
    }
}
