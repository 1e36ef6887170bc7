/*
 * Describes one hub event record: an identifier, a UUID, a reference ID, a timestamp and expiry, a
 * type defaulting to EventType.Undefined, and Meta entries.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace bridaNia.Api.Models
{
    public class HubEvent
    {
        [JsonProperty("heid")]
        public string HEID { get; set; }

        [JsonProperty("uuid")]
        public string UUID { get; set; }

        [JsonProperty("eventRefID")]
        public string EventRefID { get; set; }

        /// <summary>
        /// A plain string, so a payload placed here is written as an escaped JSON string, not a
        /// nested object.
        /// </summary>
        [JsonProperty("json")]
        public string Json { get; set; }

        [JsonProperty("ts")]
        public DateTimeOffset TS { get; set; }

        [JsonProperty("tsExpired")]
        public DateTimeOffset TSExpired { get; set; }

        [JsonProperty("type")]
        public EventType Type { get; set; } = EventType.Undefined;

        [JsonProperty("meta")]
        public List<Meta> Meta { get; set; } = new List<Meta>();
    }
}
