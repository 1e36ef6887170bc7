/*
 * Describes an event by id and type, with a processed flag and a test-mode value kept as a string
 * rather than a bool.
 */
using System;
using Newtonsoft.Json;

namespace PeachModels.Models
{
    public class PeachEvent
    {
        [JsonProperty("eventId")]
        public string EventId { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("testmode")]
        public string TestMode { get; set; }

        [JsonProperty("processed")]
        public bool Processed { get; set; }
    }
}
