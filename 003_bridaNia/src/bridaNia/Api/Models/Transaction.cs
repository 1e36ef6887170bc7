/*
 * JSON record of one payment transaction keyed by txid and linking upid, uuid and ucid
 * identifiers, with status, type, amount, currency and two timestamps. Defaults mark an untouched
 * record: status Requested, type Unspecified, amount -1, currency USD, both dates a century back
 * and Ticks -1.
 */
using Newtonsoft.Json;
using System;

namespace bridaNia.Api.Models
{
    public class Transaction
    {
        [JsonProperty("txid")]
        public string TXID { get; set; } = "";

        [JsonProperty("upid")]
        public string UPID { get; set; } = "";

        [JsonProperty("uuid")]
        public string UUID { get; set; } = "";

        [JsonProperty("ucid")]
        public string UCID { get; set; } = "";

        [JsonProperty(PropertyName = "transactionStatus")]
        public TransactionStatus TransactionStatus { get; set; } = TransactionStatus.Requested;

        [JsonProperty(PropertyName = "transactionType")]
        public TransactionType TransactionType { get; set; } = TransactionType.Unspecified;

        [JsonProperty("description")]
        public string Description { get; set; } = "";

        /// <summary>
        /// Defaults to -1 so an amount that was never set can be told apart from a genuine zero
        /// amount.
        /// </summary>
        [JsonProperty(PropertyName = "amount")]
        public double Amount { get; set; } = -1;

        [JsonProperty(PropertyName = "currency")] //"GBP" or "USD" for  the moment (actual transaction currency
        public string Currency { get; set; } = "USD";

        [JsonProperty(PropertyName = "transactionResultText")]
        public string TransactionResultText { get; set; } = "";

        // regardless of the status
        [JsonProperty(PropertyName = "dtUtc")]
        public DateTimeOffset DtUtc { get; set; } = DateTime.UtcNow.AddYears(-100);

        /// <summary>
        /// DateTime.UtcNow converts implicitly to a DateTimeOffset with zero offset, then moves
        /// back 100 years, so an uncompleted transaction carries a completion date far in the past.
        /// </summary>
        [JsonProperty(PropertyName = "dtUtcCompleted")]
        public DateTimeOffset DtUtcCompleted { get; set; } = DateTime.UtcNow.AddYears(-100); //webhook moves status to Completed, dtUtcCompleted set

        [JsonProperty("ticks")] // -1 = ignore
        public long Ticks { get; set; } = -1;
    }
}
