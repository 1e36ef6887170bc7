/*
 * Declares the JSON shapes of documents, document activity, new-document requests, scripts and
 * tracking records. Each property is bound to its JSON key by a Newtonsoft.Json attribute, so
 * renaming a C# property leaves the wire format unchanged, while editing an attribute string
 * changes it. DocumentActivity is the piece they share: a Script keeps one as RecentActivity
 * beside a full list of them, and a Tracking record keeps a list.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace bridaNia.Api.Models
{
    public class Document
    {
        [JsonProperty("udid")]
        public string UDID { get; set; }

        /// <summary>
        /// Has no initializer, so an unset value is the enum's zero member.
        /// </summary>
        [JsonProperty("type")]
        public DocumentType Type { get; set; }

        [JsonProperty("ucid")]
        public string UCID { get; set; }

        /// <summary>
        /// Url, KeyRef and Ref start as null rather than empty, so a consumer has to check for null
        /// before using them.
        /// </summary>
        [JsonProperty("url")]
        public string Url { get; set; } = null;

        [JsonProperty("keyref")]
        public List<string> KeyRef { get; set; } = null;

        [JsonProperty("ref")]
        public string Ref { get; set; } = null;

        [JsonProperty(PropertyName = "dtUtcCreated")]
        public DateTimeOffset DtUtcCreated { get; set; }

        [JsonProperty(PropertyName = "dtUtcModified")]
        public DateTimeOffset DtUtcModified { get; set; }

        /// <summary>
        /// Starts as an empty list so entries can be added right after construction; a JSON null
        /// for "meta" can still replace it with null.
        /// </summary>
        [JsonProperty("meta")]
        public List<Meta> Meta { get; set; } = new List<Meta>();

        /// <summary>
        /// Defaults to -1 instead of 0, so an object whose Ticks was never set can be told apart
        /// from one holding a real zero.
        /// </summary>
        [JsonProperty("ticks")]
        public Int64 Ticks { get; set; } = -1;
    }

    public class DocumentActivity
    {
        [JsonProperty("ueid")]
        public string UEID { get; set; } = null;

        [JsonProperty("ucid")]
        public string UCID { get; set; }

        [JsonProperty("ts")]
        public DateTimeOffset TS { get; set; }

        /// <summary>
        /// Starts at ActType.Undefined, so an activity built without a type says so explicitly
        /// rather than taking whatever member happens to be zero.
        /// </summary>
        [JsonProperty("type")]
        public ActType Type { get; set; } = ActType.Undefined;

        [JsonProperty("meta")]
        public List<Meta> Meta { get; set; } = new List<Meta>();
    }

    public class NewDocumentRequest
    {
        [JsonProperty("ucid")]
        public string UCID { get; set; } = null;

        [JsonProperty("type")]
        public DocumentType Type { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; } = null;
    }

    public class Script
    {
        [JsonProperty("usid")]
        public string USID { get; set; } = null;

        /// <summary>
        /// RecentActivity is a separate reference from the Activities list; nothing here ties it to
        /// any entry of that list, so whoever fills them keeps the two in step.
        /// </summary>
        [JsonProperty("recentActivity")]
        public DocumentActivity RecentActivity { get; set; } = null;

        [JsonProperty("dtUtc")]
        public DateTimeOffset DtUtc { get; set; }

        [JsonProperty("ucid")]
        public string UCID { get; set; }

        [JsonProperty("imageURL")]
        public string ImageURL { get; set; }

        [JsonProperty("patientAvatar")]
        public string PatientAvatar { get; set; }

        [JsonProperty("patientUUID")]
        public string PatientUUID { get; set; }

        [JsonProperty("patientName")]
        public string PatientName { get; set; }

        [JsonProperty("doctorUUID")]
        public string DoctorUUID { get; set; }

        [JsonProperty("doctorName")]
        public string DoctorName { get; set; }

        [JsonProperty("doctorAvatar")]
        public string DoctorAvatar { get; set; }

        [JsonProperty("activity")]
        public List<DocumentActivity> Activities { get; set; } = new List<DocumentActivity>();
    }

    public class Tracking
    {
        [JsonProperty("utid")]
        public string UTID { get; set; }

        [JsonProperty("ucid")]
        public string UCID { get; set; }

        [JsonProperty("activities")]
        public List<DocumentActivity> Activities { get; set; } = new List<DocumentActivity>();

        /// <summary>
        /// Like Ticks on the other models, starts at -1 to mark an unset value; Hash starts empty
        /// rather than null.
        /// </summary>
        [JsonProperty("ts")]
        public Int64 TS { get; set; } = -1;

        [JsonProperty("hash")]
        public string Hash { get; set; } = "";
    }
}
