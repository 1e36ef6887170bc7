using Newtonsoft.Json;

namespace bridaNia.Api.Models
{
    /// <summary>
    /// A [PCR] Test Location (a.k.a opportunity).
    /// </summary>
    public class TestLocation
    {
        /// <summary>
        /// Declared as object so the JSON id can arrive as either a number or a string; Newtonsoft
        /// leaves it as a long, string or JToken, so cast with care.
        /// </summary>
        [JsonProperty("id")]
        public object Id { get; set; }

        /// <summary>
        /// Company requesting this opp
        /// </summary>
        [JsonProperty("companyId")]
        public string CompanyId { get; set; }

        /// <summary>
        /// Friendly location name
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Shall we show this to employees?
        /// </summary>
        [JsonProperty("active")]
        public bool Active { get; set; }

        /// <summary>
        /// Is this a COVID home kit distribution centre
        /// </summary>
        [JsonProperty("isHomeKitDistributionCentre")]
        public bool IsHomeKitDistributionCentre { get; set; }

        /// <summary>
        /// Shall we create  aPDF certificate for each test result upload?
        /// </summary>
        [JsonProperty("generateCertificate")]
        public bool GenerateCertificate { get; set; }

        /// <summary>
        /// Location code to help us with employee ID in future
        /// </summary>
        [JsonProperty("locationCode")]
        public string LocationCode { get; set; }

        /// <summary>
        /// Shall we validate that the barcode is within the batch for valid tests?
        /// </summary>
        [JsonProperty("validateBarcode")]
        public bool ValidateBarcode { get; set; }

        /// <summary>
        /// Shall we require order numbers to complete a sale
        /// </summary>
        [JsonProperty("requireOrderNumber")]
        public bool RequireOrderNumber { get; set; }

        /// <summary>
        /// Time that the test is valid for
        /// </summary>
        [JsonProperty("testingExpiryTime")]
        public object TestingExpiryTime { get; set; }

        /// <summary>
        /// Validation type (SMS, Reference)
        /// </summary>
        [JsonProperty("testValidationType")]
        public string TestValidationType { get; set; }

        /// <summary>
        /// Function (PCR, Both...?)
        /// </summary>
        [JsonProperty("locationType")]
        public string LocationType { get; set; }

        /// <summary>
        /// Held as one string, not a list; an empty string means none were given.
        /// </summary>
        [JsonProperty("appointmentTypes")]
        public string AppointmentTypes { get; set; } = "";

        [JsonProperty("testTypes")]
        public string TestTypes { get; set; } = "";

        // Multiple labs for a location to route rapid swabs to labs
        [JsonProperty("labs")]
        public string Labs { get; set; } = "";

        /// <summary>
        /// Nullable, so a missing value reads as null rather than zero, which keeps "no limit set"
        /// apart from "limit of zero".
        /// </summary>
        [JsonProperty("maxOrderTestQuantity")]
        public int? MaxOrderTestQuantity { get; set; }

        [JsonProperty("maxTotalTestQuantity")]
        public int? MaxTotalTestQuantity { get; set; }

    }
}
