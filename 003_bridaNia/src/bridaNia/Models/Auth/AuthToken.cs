/*
 * Stores a user's access, basic-auth and refresh tokens by UUID together with created, updated and
 * expiry times; string fields default to empty so they are never null unless set to null.
 */
using System;

using Newtonsoft.Json;

namespace bridaNia.Models.Auth
{
    public class AuthToken
    {

        
        //Properties
        [JsonProperty(PropertyName = "uuid")]
        public string UUID { get; set; } = "";

        [JsonProperty(PropertyName = "accessToken")]
        public string AccessToken { get; set; } = "";

        [JsonProperty(PropertyName = "basicAuthToken")]
        public string BasicAuthToken { get; set; } = "";

        [JsonProperty(PropertyName = "refreshToken")]
        public string RefreshToken { get; set; } = "";

        /// <summary>
        /// Plain DateTime values; the UTC naming is not enforced by the type.
        /// </summary>
        [JsonProperty(PropertyName = "createdUTC")]
        public DateTime CreatedUTC { get; set; }

        [JsonProperty(PropertyName = "updatedUTC")]
        public DateTime UpdatedUTC { get; set; }

        [JsonProperty(PropertyName = "expiryUTC")]
        public DateTime ExpiryUTC { get; set; }
    }
}
