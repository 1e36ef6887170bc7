/*
 * JSON record of one person's test result, tying result and certificate fields to urid, udid, uuid
 * and parentUUID identifiers, notification timestamps and a hash. Most strings default to empty,
 * but Result, AppointmentType, AppointmentDay, TestType, Certificate and CertificateUrl have no
 * initialiser and stay null when not supplied.
 */
using Newtonsoft.Json;
using System;

namespace bridaNia.Api.Models
{
    /// <summary>
    /// A PCR Test result for an individual
    /// </summary>
    public class TestResult
    {
        [JsonProperty(PropertyName = "result")]
        public string Result { get; set; }

        [JsonProperty(PropertyName = "appointmentType")]
        public string AppointmentType { get; set; }

        [JsonProperty(PropertyName = "appointmentDay")]
        public string AppointmentDay { get; set; }

        [JsonProperty(PropertyName = "testType")]
        public string TestType { get; set; }

        [JsonProperty(PropertyName = "certificate")]
        public string Certificate { get; set; }

        [JsonProperty(PropertyName = "certificateUrl")]
        public string CertificateUrl { get; set; }

        [JsonProperty(PropertyName = "urid")]
        public string URID { get; set; } = "";

        [JsonProperty(PropertyName = "udid")]
        public string UDID { get; set; } = "";

        /// <summary>
        /// Starts false, and DtNotificationProcessed has no default, so the flag and its timestamp
        /// must be set together by the caller.
        /// </summary>
        [JsonProperty(PropertyName = "processed")]
        public bool Processed { get; set; }

        [JsonProperty("uuid")]
        public string UUID { get; set; } = "";

        [JsonProperty("parentUUID")]
        public string ParentUUID { get; set; } = "";

        /// <summary>
        /// This and the next two timestamps have no initialiser, so they hold
        /// DateTimeOffset.MinValue when absent from the JSON.
        /// </summary>
        [JsonProperty(PropertyName = "dtNotificationRecorded")]
        public DateTimeOffset DtNotificationRecorded { get; set; }

        [JsonProperty(PropertyName = "dtNotificationProcessed")]
        public DateTimeOffset DtNotificationProcessed { get; set; }

        [JsonProperty(PropertyName = "dtUpdated")]
        public DateTimeOffset DtUpdated { get; set; }

        [JsonProperty(PropertyName = "hash")]
        public string Hash { get; set; } = "";

        [JsonProperty(PropertyName = "tmpVerificationQR")]
        public string TmpVerificationQR { get; set; } = "";

        [JsonProperty(PropertyName = "tmpName")]
        public string TmpName { get; set; } = "";

        [JsonProperty(PropertyName = "tmpAvatar")]
        public string TmpAvatar { get; set; } = "";

        [JsonProperty(PropertyName = "covidTestId")]
        public string CovidTestID { get; set; } = "";

        /// <summary>
        /// Defaults to a hundred years before construction, taken from local DateTimeOffset.Now, so
        /// an unset tested date lies far in the past rather than at MinValue.
        /// </summary>
        [JsonProperty(PropertyName = "testedDate")]
        public DateTimeOffset TestedDate { get; set; } = DateTimeOffset.Now.AddYears(-100);

        /// <summary>
        /// Nullable, yet a new object is not null: it defaults to one month after construction, and
        /// only an explicit JSON null or assignment clears it.
        /// </summary>
        [JsonProperty(PropertyName = "expiryDate")]
        public DateTimeOffset? ExpiryDate { get; set; } = DateTimeOffset.Now.AddMonths(1);

        /// <summary>
        /// Same century-back default as TestedDate, from its own DateTimeOffset.Now call.
        /// </summary>
        [JsonProperty(PropertyName = "resultUpdatedDate")]
        public DateTimeOffset ResultUpdatedDate { get; set; } = DateTimeOffset.Now.AddYears(-100);
    }
}
