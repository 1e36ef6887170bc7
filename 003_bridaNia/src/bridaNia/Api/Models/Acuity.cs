/*
 * Maps an appointment record to .NET types and reads and writes it through one shared settings
 * object. FromJson and the ToJson extension both use Converter.Settings, so reading and writing
 * treat dates and metadata the same way. Most fields stay strings as received. Only the
 * DateTimeOffset fields are parsed as dates, and duration arrives as a quoted number that
 * ParseStringConverter turns into a long and writes back as a string. Form and ValueObject hold
 * the intake forms nested inside each appointment.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace bridaNia.Api.Models
{

    /// <summary>
    /// Field names follow the incoming JSON. ClassId, Labels, Certificate, ScheduledBy and AddonIDs
    /// are typed as object so any JSON shape is accepted.
    /// </summary>
    public class AcuityAppointment
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("appointmentId")]
        public string AppointmentId { get; set; }

        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("lastName")]
        public string LastName { get; set; }

        [JsonProperty("phone")]
        public string Phone { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        /// <summary>
        /// Kept as strings; with DateParseHandling.None, date-like text reaches these properties
        /// unchanged.
        /// </summary>
        [JsonProperty("date")]
        public string Date { get; set; }

        [JsonProperty("time")]
        public string Time { get; set; }

        [JsonProperty("endTime")]
        public string EndTime { get; set; }

        [JsonProperty("dateCreated")]
        public string DateCreated { get; set; }

        /// <summary>
        /// Parsed by the ISO converter in Converter.Settings; text without an offset is taken as
        /// UTC.
        /// </summary>
        [JsonProperty("datetimeCreated")]
        public DateTimeOffset DatetimeCreated { get; set; }

        [JsonProperty("datetime")]
        public DateTimeOffset Datetime { get; set; }

        [JsonProperty("price")]
        public string Price { get; set; }

        [JsonProperty("priceSold")]
        public string PriceSold { get; set; }

        [JsonProperty("paid")]
        public string Paid { get; set; }

        [JsonProperty("amountPaid")]
        public string AmountPaid { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("appointmentTypeID")]
        public long AppointmentTypeId { get; set; }

        [JsonProperty("classID")]
        public object ClassId { get; set; }

        [JsonProperty("addonIDs")]
        public List<object> AddonIDs { get; set; }

        [JsonProperty("category")]
        public string Category { get; set; }

        /// <summary>
        /// Arrives as a JSON string such as "30" and is converted to 30 by ParseStringConverter;
        /// non-numeric text throws during deserialization.
        /// </summary>
        [JsonProperty("duration")]
        [JsonConverter(typeof(ParseStringConverter))]
        public long Duration { get; set; }

        [JsonProperty("calendar")]
        public string Calendar { get; set; }

        [JsonProperty("calendarID")]
        public long CalendarId { get; set; }

        [JsonProperty("certificate")]
        public object Certificate { get; set; }

        [JsonProperty("confirmationPage")]
        public Uri ConfirmationPage { get; set; }

        [JsonProperty("location")]
        public string Location { get; set; }

        [JsonProperty("notes")]
        public string Notes { get; set; }

        [JsonProperty("timezone")]
        public string Timezone { get; set; }

        [JsonProperty("calendarTimezone")]
        public string CalendarTimezone { get; set; }

        [JsonProperty("canceled")]
        public bool Canceled { get; set; }

        [JsonProperty("canClientCancel")]
        public bool CanClientCancel { get; set; }

        [JsonProperty("canClientReschedule")]
        public bool CanClientReschedule { get; set; }

        [JsonProperty("labels")]
        public object Labels { get; set; }

        [JsonProperty("forms")]
        public List<Form> Forms { get; set; }

        [JsonProperty("formsText")]
        public string FormsText { get; set; }

        [JsonProperty("isVerified")]
        public bool IsVerified { get; set; }

        [JsonProperty("scheduledBy")]
        public object ScheduledBy { get; set; }

        /// <summary>
        /// Uses the same settings as ToJson, so a read-then-write round trip keeps duration quoted
        /// and date strings raw.
        /// </summary>
        public static AcuityAppointment FromJson(string json) =>
            JsonConvert.DeserializeObject<AcuityAppointment>(json, Converter.Settings);

        /// <summary>
        /// Defaults to true when the JSON has no isActive key.
        /// </summary>
        [JsonProperty("isActive")]
        public bool IsActive { get; set; } = true;
    }

    /// <summary>
    /// One intake form; its answers are listed as ValueObject entries, each linking a field id to a
    /// text value.
    /// </summary>
    public class Form
    {
        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("values")]
        public List<ValueObject> Values { get; set; }
    }

    public class ValueObject
    {
        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("fieldID")]
        public long FieldId { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }

    /// <summary>
    /// Extension method so an appointment can be written with appointment.ToJson() using the shared
    /// settings.
    /// </summary>
    public static class Serialize
    {
        public static string ToJson(this AcuityAppointment self) =>
            JsonConvert.SerializeObject(self, Converter.Settings);
    }

    internal static class Converter
    {
        /// <summary>
        /// Ignore makes keys such as $id or $type ordinary data rather than reference or type
        /// metadata. DateParseHandling.None stops the reader turning date-like text into dates
        /// before it reaches string properties.
        /// </summary>
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
            Converters =
            {
                new IsoDateTimeConverter { DateTimeStyles = DateTimeStyles.AssumeUniversal }
            },
        };
    }

    internal class ParseStringConverter : JsonConverter
    {
        /// <summary>
        /// Claims long and long? so the converter can also be registered globally, not only through
        /// the attribute on Duration.
        /// </summary>
        public override bool CanConvert(Type t) => t == typeof(long) || t == typeof(long?);

        public override object? ReadJson(JsonReader reader, Type t, object? existingValue, JsonSerializer serializer)
        {
            // A JSON null yields null instead of reaching the parse step.
            if (reader.TokenType == JsonToken.Null) return null;
            var value = serializer.Deserialize<string>(reader);
            long l;
            // Reads the token as a string first, so "45" becomes 45 while "4.5" or "abc" fail
            // TryParse.
            if (long.TryParse(value, out l))
            {
                return l;
            }
            // Any text that is not a whole number in long range ends deserialization with this
            // exception.
            throw new Exception("Cannot unmarshal type long");
        }

        public override void WriteJson(JsonWriter writer, object? untypedValue, JsonSerializer serializer)
        {
            // A null value is written as JSON null.
            if (untypedValue == null)
            {
                serializer.Serialize(writer, null);
                return;
            }
            var value = (long)untypedValue;
            // Writes 45 as "45", matching the quoted form ReadJson expects.
            serializer.Serialize(writer, value.ToString());
            return;
        }

        public static readonly ParseStringConverter Singleton = new ParseStringConverter();
    }
}
