/*
 * JSON shapes for one query response: TmQueryResult wraps a success flag and newId around a
 * TmQueryResultData object, which holds the appointment type, a TmQueryResultIndividual name pair,
 * test ID list, order item ID and location and validation fields.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace bridaNia.Api.Models
{
    /// <summary>
    /// Test metrics query/response combo
    /// </summary>
    public class TmQueryResult
    {
        [JsonProperty("success")]
        public bool Success { get; set; }

        [JsonProperty("newId")]
        public string NewID { get; set; }

        /// <summary>
        /// Stays null when the response has no data property, so read Success and check Data before
        /// using it.
        /// </summary>
        [JsonProperty("data")]
        public TmQueryResultData Data { get; set; }
    }

    public class TmQueryResultData
    {
        [JsonProperty("appointmentType")]
        public string AppointmentType { get; set; }

        [JsonProperty("individual")]
        public TmQueryResultIndividual Individual { get; set; }

        /// <summary>
        /// No initialiser, so it stays null when testIds is missing; check for null before
        /// enumerating.
        /// </summary>
        [JsonProperty("testIds")]
        public List<string> TestIds { get; set; }

        [JsonProperty("orderItemId")]
        public string OrderItemID { get; set; }

        [JsonProperty("locationCode")]
        public string LocationCode { get; set; } = "";

        /// <summary>
        /// Defaults to empty; its length is not checked here despite the name.
        /// </summary>
        [JsonProperty("twelveDigitReference")]
        public string TwelveDigitReference { get; set; } = "";

        [JsonProperty("validationType")]
        public string ValidationType { get; set; }
    }

    public class TmQueryResultIndividual
    {
        [JsonProperty("firstName")]
        public string FirstName { get; set; } = "";

        [JsonProperty("lastName")]
        public string LastName { get; set; } = "";
    }
}
