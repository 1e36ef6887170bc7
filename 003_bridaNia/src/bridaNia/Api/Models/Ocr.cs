/*
 * Models a text-recognition exchange: a request carrying one url, and a result nested as regions,
 * then lines, then words, each with a bounding box string.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace bridaNia.Api.Models
{
    /// <summary>
    /// Url defaults to empty rather than null.
    /// </summary>
    public class OcrRequest
    {
        [JsonProperty(PropertyName = "url")]
        public string Url { get; set; } = "";
    }

    /// <summary>
    /// Every property uses NullValueHandling.Ignore, so null values are left out when writing and
    /// not assigned when reading.
    /// </summary>
    public class OcrResult
    {
        [JsonProperty("language", NullValueHandling = NullValueHandling.Ignore)]
        public string Language { get; set; }

        /// <summary>
        /// Nullable so a missing angle stays null instead of becoming 0.
        /// </summary>
        [JsonProperty("textAngle", NullValueHandling = NullValueHandling.Ignore)]
        public double? TextAngle { get; set; }

        [JsonProperty("orientation", NullValueHandling = NullValueHandling.Ignore)]
        public string Orientation { get; set; }

        [JsonProperty("regions", NullValueHandling = NullValueHandling.Ignore)]
        public List<Region> Regions { get; set; }

        /// <summary>
        /// Read as a DateTimeOffset and nullable, so an absent value remains null.
        /// </summary>
        [JsonProperty("modelVersion", NullValueHandling = NullValueHandling.Ignore)]
        public DateTimeOffset? ModelVersion { get; set; }
    }

    public class Region
    {
        /// <summary>
        /// Kept as the raw string; splitting it into coordinates is left to callers.
        /// </summary>
        [JsonProperty("boundingBox", NullValueHandling = NullValueHandling.Ignore)]
        public string BoundingBox { get; set; }

        [JsonProperty("lines", NullValueHandling = NullValueHandling.Ignore)]
        public List<Line> Lines { get; set; }
    }

    public class Line
    {
        [JsonProperty("boundingBox", NullValueHandling = NullValueHandling.Ignore)]
        public string BoundingBox { get; set; }

        [JsonProperty("words", NullValueHandling = NullValueHandling.Ignore)]
        public List<Word> Words { get; set; }
    }

    public class Word
    {
        [JsonProperty("boundingBox", NullValueHandling = NullValueHandling.Ignore)]
        public string BoundingBox { get; set; }

        [JsonProperty("text", NullValueHandling = NullValueHandling.Ignore)]
        public string Text { get; set; }
    }
}
