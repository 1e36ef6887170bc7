/*
 * JSON record of one membership of a user: its type, added and expiry timestamps, an active flag,
 * a purchase reference, a title and a platform.
 */
using Newtonsoft.Json;
using System;

namespace bridaNia.Api.Models
{
    /// <summary>
    /// Access rights for the user
    /// </summary>
    public class Membership
    {
        [JsonProperty("mid")]
        public string MID { get; set; }

        [JsonProperty("type")]
        public MembershipType Type { get; set; }

        [JsonProperty("addedUtc")]
        public DateTimeOffset AddedUTC { get; set; }

        [JsonProperty("expiryUtc")]
        public DateTimeOffset ExpiryUTC { get; set; }

        /// <summary>
        /// Defaults to true independently of ExpiryUTC; the class does not derive either value from
        /// the other, so a past expiry can still read as active.
        /// </summary>
        [JsonProperty("active")]
        public bool Active { get; set; } = true;

        [JsonProperty("purchaseReference")]
        public string PurchaseReference { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        // PC or MOBILE
        [JsonProperty("platform")]
        public string Platform { get; set; } = "PC";
    }
}
