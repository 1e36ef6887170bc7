/*
 * Maps a JSON prediction result. AIPredictionModel carries an id, project, iteration, creation
 * time and a list of Prediction entries, and each Prediction gives a probability, a tag id and
 * name, and a BoundingBox of double-valued left, top, width and height. No property has an
 * initializer, so Predictions and BoundingBox are null when their keys are absent.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace bridaNia.DAL.Models.Azure
{
    public class BoundingBox
    {
        [JsonProperty("left")]
        public double Left { get; set; }

        [JsonProperty("top")]
        public double Top { get; set; }

        [JsonProperty("width")]
        public double Width { get; set; }

        [JsonProperty("height")]
        public double Height { get; set; }
    }

    public class Prediction
    {
        [JsonProperty("probability")]
        public double Probability { get; set; }

        [JsonProperty("tagId")]
        public string TagId { get; set; }

        [JsonProperty("tagName")]
        public string TagName { get; set; }

        [JsonProperty("boundingBox")]
        public BoundingBox BoundingBox { get; set; }
    }

    public class AIPredictionModel
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("project")]
        public string Project { get; set; }

        [JsonProperty("iteration")]
        public string Iteration { get; set; }

        [JsonProperty("created")]
        public DateTime Created { get; set; }

        [JsonProperty("predictions")]
        public List<Prediction> Predictions { get; set; }
    }
}
