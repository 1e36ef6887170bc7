/*
 * Describes a payment request and its outcome fields, with defaults chosen so an empty instance
 * still serializes usable values. Currency defaults to ZAR. Email sending is on and SMS off.
 * Expiry is 3600. Invoice id, notes and paymentId default to empty strings. The lists and the
 * remaining strings stay null until set.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace PeachModels.Models
{
    public class Payment
    {
        [JsonProperty("amount")]
        public double Amount { get; set; }

        [JsonProperty("currency")]
        public string Currency { get; set; } = "ZAR";

        [JsonProperty("merchantInvoiceId")]
        public string MerchantInvoiceId { get; set; } = "";

        [JsonProperty("registrationId")]
        public string RegistrationId { get; set; }

        [JsonProperty("sendSms")]
        public bool SendSms { get; set; }

        [JsonProperty("sendEmail")]
        public bool SendEmail { get; set; } = true;

        /// <summary>
        /// Defaults to 3600; the unit is not fixed by this code.
        /// </summary>
        [JsonProperty("expiryTime")]
        public int ExpiryTime { get; set; } = 3600;

        [JsonProperty("files")]
        public List<File> Files { get; set; }

        [JsonProperty("notes")]
        public string Notes { get; set; } = "";

        [JsonProperty("emailCc")]
        public string EmailCc { get; set; }

        [JsonProperty("emailBcc")]
        public string EmailBcc { get; set; }

        /// <summary>
        /// Typed as object, so each entry keeps whatever JSON shape it was read with.
        /// </summary>
        [JsonProperty("attachment")]
        public List<object> Attachment { get; set; }

        [JsonProperty("mode")]
        public string Mode { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("eventTimestamp")]
        public string EventTimestamp { get; set; }

        [JsonProperty("paymentId")]
        public string PaymentId { get; set; } = "";
    }
}
