/*
 * Records one consultation: the doctor, the patient sub-profile, its lifecycle and payment state,
 * and the raw payment request and responses attached to it. Enum fields start at their Undefined
 * member. Lists start empty. Ticks starts at -1. The string status fields start empty, so a new
 * instance serializes without nulls for those fields. Participant uses the same timestamp and
 * ticks layout for each party in a session.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;
using PeachModels.Models;

namespace bridaNia.Api.Models
{
    /// <summary>
    /// The payment link request is stored as built, and the reply is stored as returned. Later
    /// activity replies are appended to PaymentActivityResponse.
    /// </summary>
    public class Consultation
    {
        [JsonProperty("ucid")]
        public string UCID { get; set; }

        [JsonProperty("doctor")]
        public Doctor Doctor { get; set; }

        [JsonProperty("patient")]
        public SubProfile Patient { get; set; }

        /// <summary>
        /// Starts at Undefined so an unset type is distinguishable from any real one.
        /// </summary>
        [JsonProperty("type")]
        public ConsultationType Type { get; set; } = ConsultationType.Undefined;

        [JsonProperty("statedReason")]
        public string StatedReason { get; set; } = "";

        [JsonProperty("sessionID")]
        public string SessionID { get; set; }

        [JsonProperty("sessionTokenDoctor")]
        public string SessionTokenDoctor { get; set; }

        [JsonProperty("sessionTokenPatient")]
        public string SessionTokenPatient { get; set; }

        /// <summary>
        /// Initialised empty so callers can add documents without a null check.
        /// </summary>
        [JsonProperty("documents")]
        public List<Document> Documents { get; set; } = new List<Document>();

        [JsonProperty("isRepeat")]
        public bool IsRepeat { get; set; }

        [JsonProperty("isFollowup")]
        public bool IsFollowup { get; set; }

        [JsonProperty("consultationStatus")]
        public ConsultationStatus ConsultationStatus { get; set; } = ConsultationStatus.Undefined;

        [JsonProperty("paymentStatus")]
        public PaymentStatus PaymentStatus { get; set; } = PaymentStatus.Undefined;

        [JsonProperty("paymentStatusText")]
        public string PaymentStatusText { get; set; } = "";

        [JsonProperty("scriptStatus")]
        public ScriptStatus ScriptStatus { get; set; } = ScriptStatus.Undefined;

        [JsonProperty("txid")]
        public string TXID { get; set; } = "";

        [JsonProperty("meta")]
        public List<Meta> Meta { get; set; } = new List<Meta>();

        /// <summary>
        /// Typed DateTime while the other timestamps are DateTimeOffset, so no offset is stored
        /// with the scheduled time.
        /// </summary>
        [JsonProperty("dtUtcScheduled")]
        public DateTime DtUtcScheduled { get; set; }

        [JsonProperty(PropertyName = "dtUtcCreated")]
        public DateTimeOffset DtUtcCreated { get; set; }

        [JsonProperty(PropertyName = "dtUtcModified")]
        public DateTimeOffset DtUtcModified { get; set; }

        [JsonProperty(PropertyName = "dtUtcStarted")]
        public DateTimeOffset DtUtcStarted { get; set; }

        [JsonProperty(PropertyName = "dtUtcCompleted")]
        public DateTimeOffset DtUtcCompleted { get; set; }

        [JsonProperty("consultationProgress")]
        public string ConsultationProgress { get; set; } = "";

        /// <summary>
        /// -1 is the initial value before any tick count is assigned.
        /// </summary>
        [JsonProperty("ticks")]
        public long Ticks { get; set; } = -1;

        [JsonProperty("invoiceID")]
        public string InvoiceID { get; set; } = "";

        [JsonProperty("amount")]
        public double Amount { get; set; }

        [JsonProperty("currency")]
        public string Currency { get; set; } = "ZAR";

        /// <summary>
        /// Holds the GenerateLink body, including its Authentication block, as part of the
        /// consultation record.
        /// </summary>
        [JsonProperty("paymentRequest")]
        public GenerateLink PaymentRequest { get; set; }

        /// <summary>
        /// The reply to PaymentRequest; null until one is stored.
        /// </summary>
        [JsonProperty("paymentRequestResponse")]
        public ResponseRoot PaymentRequestResponse { get; set; }

        /// <summary>
        /// Starts empty and collects one ResponseRoot per activity reply added.
        /// </summary>
        [JsonProperty("paymentActivityResponse")]
        public List<ResponseRoot> PaymentActivityResponse { get; set; } = new List<ResponseRoot>();
    }

    /// <summary>
    /// One party in a session, with its status and type enums, metadata list and the same lifecycle
    /// timestamps as Consultation.
    /// </summary>
    public class Participant
    {
        [JsonProperty("uuid")]
        public string UUID { get; set; }

        [JsonProperty("udid")]
        public string UDID { get; set; }

        [JsonProperty("status")]
        public SessionStatus Status { get; set; }

        [JsonProperty("type")]
        public ParticipantType Type { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("meta")]
        public List<Meta> Meta { get; set; } = new List<Meta>();

        [JsonProperty(PropertyName = "dtUtcCreated")]
        public DateTimeOffset DtUtcCreated { get; set; }

        [JsonProperty(PropertyName = "dtUtcModified")]
        public DateTimeOffset DtUtcModified { get; set; }

        [JsonProperty(PropertyName = "dtUtcStarted")]
        public DateTimeOffset DtUtcStarted { get; set; }

        [JsonProperty(PropertyName = "dtUtcCompleted")]
        public DateTimeOffset DtUtcCompleted { get; set; }

        /// <summary>
        /// Starts at -1 like Consultation.Ticks.
        /// </summary>
        [JsonProperty("ticks")]
        public long Ticks { get; set; } = -1;
    }
}
