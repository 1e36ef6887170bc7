using Newtonsoft.Json;
using System;

namespace bridaNia.Api.Models
{
    /// <summary>
    /// For staff to atore the result of Swab tests as they come out of these runs
    /// </summary>
    public class TestImportData
    {
        /// <summary>
        /// TestID to update
        /// </summary>
        [JsonProperty("testId")]
        public string TestId { get; set; }
        
        /// <summary>
        /// Order item id for correct tracking
        /// </summary>
        [JsonProperty("orderItemId")]
        public string OrderItemId { get; set; }

        /// <summary>
        /// Test barcode - must match ID (and will on all business tests)
        /// </summary>
        [JsonProperty("barcode")]
        public string Barcode { get; set; }

        /// <summary>
        /// First name
        /// </summary>
        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        /// <summary>
        /// Last name
        /// </summary>
        [JsonProperty("lastName")]
        public string LastName { get; set; }

        /// <summary>
        /// Gender
        /// </summary>
        [JsonProperty("gender")]
        public string Gender { get; set; }

        /// <summary>
        /// Date of birth
        /// </summary>
        [JsonProperty("dateOfBirth")]
        public string DateOfBirth { get; set; }

        /// <summary>
        /// Email address
        /// </summary>
        [JsonProperty("email")]
        public string Email { get; set; }

        /// <summary>
        /// Phone number
        /// </summary>
        [JsonProperty("phone")]
        public string Phone { get; set; }

        /// <summary>
        /// Country
        /// </summary>
        [JsonProperty("country")]
        public string Country { get; set; }

        /// <summary>
        /// Ethnicity
        /// </summary>
        [JsonProperty("ethnicity")]
        public string Ethnicity { get; set; }

        /// <summary>
        /// Vaccination Type
        /// </summary>
        [JsonProperty("vaccinationType")]
        public string VaccinationType { get; set; }

        /// <summary>
        /// Date of arrival
        /// </summary>
        [JsonProperty("dateOfArrival")]
        public string DateOfArrival { get; set; }

        /// <summary>
        /// Mode of transport
        /// </summary>
        [JsonProperty("modeOfTransport")]
        public string ModeOfTransport { get; set; }

        /// <summary>
        /// Transport number
        /// </summary>
        [JsonProperty("transportNumber")]
        public string TransportNumber { get; set; }

        /// <summary>
        /// Date of test on last departure
        /// </summary>
        [JsonProperty("dateOfTestOnLastDeparture")]
        public string DateOfTestOnLastDeparture { get; set; }

        /// <summary>
        /// Stage
        /// </summary>
        [JsonProperty("stage")]
        public object Stage { get; set; } 
        // Generic object that is either a number (when doing computer > computer [5,6])
        // or a string (when doing mobile > mobile batch import, [Pre-Departure, Day 6 etc])

        /// <summary>
        /// Office no/code
        /// </summary>
        [JsonProperty("locationCode")]
        public string LocationCode { get; set; }

        /// <summary>
        /// Positive or Negative mainly (Partial, Inconclusive, Invalid are no result)
        /// </summary>
        [JsonProperty("result")]
        public string Result { get; set; }

        /// <summary>
        /// URL to the actual video from the test storage
        /// </summary>
        [JsonProperty("imageUrl")]
        public string ImageUrl { get; set; }

        /// <summary>
        /// Where was this test recorded - corrects for timezones.
        /// </summary>
        [JsonProperty("timeZoneOffset")]
        public int TimeZoneOffset { get; set; }

        /// <summary>
        /// Not nullable, so a payload that omits testedDate leaves this at default(DateTimeOffset),
        /// year 1, offset zero; check for that before trusting it as a real test time.
        /// </summary>
        [JsonProperty("testedDate")]
        public DateTimeOffset TestedDate { get; set; }

        /// <summary>
        /// Defaults to an empty string rather than null, so readers can compare or concatenate
        /// without a null check when the field is absent from the JSON.
        /// </summary>
        [JsonProperty("orderNumber")]
        public string OrderNumber { get; set; } = "";

        [JsonProperty("passportNumber")]
        public string PassportNumber { get; set; } = "";

        [JsonProperty("address")]
        public string Address { get; set; } = "";

        [JsonProperty("city")]
        public string City { get; set; } = "";

        [JsonProperty("postcode")]
        public string Postcode { get; set; } = "";

        /// <summary>
        /// Kept as free text; nothing here ties it to TestLocation.AppointmentTypes, so any
        /// matching happens where the two are compared.
        /// </summary>
        [JsonProperty("appointmentType")]
        public string AppointmentType { get; set; } = "";
    }
}
