/*
 * JSON record of the review of one self-test video, holding the reviewer's UUID, live and archived
 * video URLs, upload, in-review and completion timestamps and a review status.
 */
using Newtonsoft.Json;
using System;

namespace bridaNia.Api.Models
{
    public class VideoReview
    {
        [JsonProperty("selfTestId")]
        public string SelfTestId { get; set; }

        [JsonProperty("reviewerUUID")]
        public string ReviewerUUID { get; set; }

        [JsonProperty("videoUrl")]
        public string VideoUrl { get; set; }

        [JsonProperty("videoUrlArchived")]
        public string VideoUrlArchived { get; set; }

        [JsonProperty("uploadDate")]
        public DateTimeOffset UploadDate { get; set; }

        [JsonProperty("inReviewDate")]
        public DateTimeOffset InReviewDate { get; set; }

        [JsonProperty("reviewCompletedDate")]
        public DateTimeOffset ReviewCompletedDate { get; set; }

        /// <summary>
        /// Starts as Undefined while the three dates have no initialiser, so a fresh record shows
        /// MinValue timestamps until each stage sets them.
        /// </summary>
        [JsonProperty("reviewStatus")]
        public ReviewStatus ReviewStatus { get; set; } = ReviewStatus.Undefined;
    }
}
