/*
 * Defines the remaining JSON models: adverts and campaigns, a generic Meta entry, app versions,
 * payment methods, system URLs and messages, order data, an error wrapper, notification records
 * and the SelfTest record. Meta is the shared extension type, held as a list by Advert and
 * AdvertisingCampaign and typed through MetaType, MetaSubType, Order and MetaValue. An
 * AdvertisingCampaign's Inventory holds Advert objects. Property names map to JSON keys through
 * Newtonsoft.Json attributes, and many fields carry defaults so an unfilled object still
 * serializes to fixed values.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace bridaNia.Api.Models
{
    public class Advert
    {
        [JsonProperty("uaid")]
        public string UAID { get; set; }

        [JsonProperty("type")]
        public AdvertType Type { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "dtUtcModified")]
        public DateTimeOffset DtUtcModified { get; set; }

        [JsonProperty(PropertyName = "dtUtcExpire")]
        public DateTimeOffset DtUtcExpire { get; set; }

        /// <summary>
        /// Starts as an empty list, so it can be added to at once; a JSON null can still replace
        /// it.
        /// </summary>
        [JsonProperty("deviceCompatibility")]
        public List<DeviceType> DeviceCompatibility { get; set; } = new List<DeviceType>();

        [JsonProperty("meta")]
        public List<Meta> Meta { get; set; } = new List<Meta>();

        /// <summary>
        /// Starts at -1, so a Ticks value that was never set can be told apart from zero.
        /// </summary>
        [JsonProperty("ticks")]
        public Int64 Ticks { get; set; } = -1;
    }

    public class AdvertisingCampaign
    {
        [JsonProperty("ucid")]
        public string UCID { get; set; }

        [JsonProperty(PropertyName = "dtUtcActiveFrom")]
        public DateTimeOffset DtUtcActiveFrom { get; set; }

        [JsonProperty(PropertyName = "dtUtcActiveTo")]
        public DateTimeOffset DtUtcActiveTo { get; set; }

        [JsonProperty("targetGroups")]
        public List<string> TargetGroups { get; set; } = new List<string>();

        /// <summary>
        /// Unlike TargetGroups and Meta, Inventory has no initializer, so it is null until adverts
        /// are assigned and must be checked before iterating.
        /// </summary>
        [JsonProperty(PropertyName = "inventory")]
        public List<Advert> Inventory { get; set; }

        [JsonProperty(PropertyName = "dtUtcModified")]
        public DateTimeOffset DtUtcModified { get; set; }

        [JsonProperty(PropertyName = "meta")]
        public List<Meta> Meta { get; set; } = new List<Meta>();

        [JsonProperty("ticks")]
        public Int64 Ticks { get; set; } = -1;
    }

    /// <summary>
    /// Order defaults to -1 and the text fields to empty strings, while GUID is null until
    /// assigned.
    /// </summary>
    public class Meta
    {
        [JsonProperty("guid")]
        public string GUID { get; set; }

        [JsonProperty("metaType")]
        public string MetaType { get; set; } = "";

        [JsonProperty("metaSubType")]
        public string MetaSubType { get; set; } = "";

        [JsonProperty("order")]
        public int Order { get; set; } = -1;

        [JsonProperty("metaValue")]
        public string MetaValue { get; set; } = "";

        /// <summary>
        /// Newtonsoft.Json writes a KeyValuePair as an object with Key and Value members; left
        /// unassigned, it is the default pair with both strings null.
        /// </summary>
        [JsonProperty("kv")]
        public KeyValuePair<string, string> KV { get; set; }

        [JsonProperty(PropertyName = "dtUtcUpdated")]
        public DateTimeOffset DtUtcUpdated { get; set; }
    }

    public class MobileAppVersion
    {
        [JsonProperty("avid")]
        public string AVID { get; set; }

        /// <summary>
        /// Starts at -1, which marks a version that was never set.
        /// </summary>
        [JsonProperty("version")]
        public double Version { get; set; } = -1;

        [JsonProperty(PropertyName = "dtUpdated")]
        public DateTimeOffset DtUpdated { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; } = "";
    }

    /// <summary>
    /// Details, unlike the string fields, has no initializer and stays null until a list is
    /// assigned; each pair in it is written as an object with Key and Value members.
    /// </summary>
    public class PaymentMethod
    {
        [JsonProperty("upid")]
        public string UPID { get; set; }

        [JsonProperty(PropertyName = "paymentType")]
        public string PaymentType { get; set; } = "";

        [JsonProperty(PropertyName = "paymentProcessor")]
        public string PaymentProcessor { get; set; }

        [JsonProperty(PropertyName = "paymentToken")]
        public string PaymentToken { get; set; } = "";
        // kv pair holding dynamic information that describes the payment method e.g cardnumber name date maskednumber
        [JsonProperty(PropertyName = "details")]
        public List<KeyValuePair<string,string>> Details { get; set; }

        [JsonProperty(PropertyName = "dtUtcAdded")]
        public DateTimeOffset DtUtcAdded { get; set; }

        [JsonProperty(PropertyName = "dtUtcUpdated")]
        public DateTimeOffset DtUtcUpdated { get; set; }

        [JsonProperty(PropertyName = "dtUtcLastUsed")]
        public DateTimeOffset DtUtcLastUsed { get; set; }

        [JsonProperty(PropertyName = "isDefault")]
        public bool IsDefault { get; set; } = false;

        /// <summary>
        /// IsDeleted is a flag on the record rather than its absence. DtUtcDeleted holds the
        /// default DateTimeOffset (year 1, zero offset) until a deletion time is set.
        /// </summary>
        [JsonProperty(PropertyName = "isDeleted")]
        public bool IsDeleted { get; set; } = false;


        [JsonProperty(PropertyName = "dtUtcDeleted")]
        public DateTimeOffset DtUtcDeleted { get; set; }

        [JsonProperty("ticks")]
        public Int64 Ticks { get; set; } = -1;
    }

    public class SystemUrl
    {
        [JsonProperty("uid")]
        public string UID { get; set; }

        /// <summary>
        /// Starts at Env.Undefined, so a URL with no environment assigned is marked as such.
        /// </summary>
        [JsonProperty("environment")]
        public Env Environment { get; set; } = Env.Undefined;

        [JsonProperty("url")]
        public string URL { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; } = "";

        [JsonProperty("description")]
        public string Description { get; set; } = "";

        [JsonProperty(PropertyName = "dtUtc")]
        public DateTimeOffset DtUtc { get; set; }
    }

    public class SystemMessage
    {
        [JsonProperty("umid")]
        public string UMID { get; set; } = null;

        /// <summary>
        /// DTUtc is a DateTime, not a DateTimeOffset like the other timestamps here, so the value
        /// carries a DateTimeKind instead of an offset, and the type itself does not hold it to
        /// UTC.
        /// </summary>
        [JsonProperty(PropertyName = "dtUtc")]
        public DateTime DTUtc { get; set; }

        [JsonProperty(PropertyName = "targetUUID")]
        public string TargetUUID { get; set; } = "";

        [JsonProperty(PropertyName = "sourceUUID")]
        public string SourceUUID { get; set; } = "";

        [JsonProperty(PropertyName = "systemAction")]
        public string SystemAction { get; set; } = "";

        [JsonProperty(PropertyName = "m1")]
        public string M1 { get; set; } = "";

        [JsonProperty(PropertyName = "m2")]
        public string M2 { get; set; } = "";

        [JsonProperty(PropertyName = "m3")]
        public string M3 { get; set; } = "";

        [JsonProperty(PropertyName = "avatarUrlSender")]
        public string AvatarUrlSender { get; set; } = "";

        /// <summary>
        /// Starts false, so a new message counts as undelivered until this is set.
        /// </summary>
        [JsonProperty(PropertyName = "delivered")]
        public bool Delivered { get; set; } = false;
    }

    /// <summary>
    /// The name and email fields start null and the others empty. ShippingAddressCountry defaults
    /// to "United Kingdom", so an order with no country set is serialized with that country.
    /// Quantity starts at 0.
    /// </summary>
    public class CreateOrderData
    {
        [JsonProperty("firstName")]
        public string FirstName { get; set; } = null;
        [JsonProperty("lastName")]
        public string LastName { get; set; } = null;
        [JsonProperty("email")]
        public string Email { get; set; } = null;
        [JsonProperty("quantity")]
        public int Quantity { get; set; } = 0;
        [JsonProperty("locationCode")]
        public string LocationCode { get; set; } = "";
        [JsonProperty("appointmentType")]
        public string AppointmentType { get; set; } = "";
        [JsonProperty("phone")]
        public string Phone { get; set; } = "";
        [JsonProperty("shippingAddressLine1")]
        public string ShippingAddressLine1 { get; set; } ="";
        [JsonProperty("shippingAddressLine2")]
        public string ShippingAddressLine2 { get; set; } = "";
        [JsonProperty("shippingAddressCity")]
        public string ShippingAddressCity { get; set; } = "";
        [JsonProperty("shippingAddressPostcode")]
        public string ShippingAddressPostcode { get; set; } = "";
        [JsonProperty("shippingAddressCountry")]
        public string ShippingAddressCountry { get; set; } = "United Kingdom";
    }


    /// <summary>
    /// Wraps a single message, serializing to an object whose only member is "error".
    /// </summary>
    public class ErrMsg
    {
        [JsonProperty(PropertyName = "error")]
        public string Error { get; set; } = "";
    }

    public class Notification
    {
        [JsonProperty(PropertyName = "tnid")]
        public string TNID { get; set; } = null;

        [JsonProperty(PropertyName = "dtNotification")]
        public DateTimeOffset DtNotification { get; set; }

        /// <summary>
        /// The only nullable timestamp in these models, so null can stand for a record not yet
        /// processed, where the other timestamps fall back to the year-1 default.
        /// </summary>
        [JsonProperty(PropertyName = "dtProcessed")]
        public DateTimeOffset? DtProcessed { get; set; } = null;

        [JsonProperty(PropertyName = "hash")]
        public string Hash { get; set; } = "";

        [JsonProperty(PropertyName = "testID")]
        public string TestID { get; set; } = "";
    }

    /// <summary>
    /// Many fields carry defaults: Processed starts true, ResultAI starts as ".", AppVersion as "0"
    /// and mobileType as "iOS", so a record built without setting them already reports those
    /// values.
    /// </summary>
    public class SelfTest
    {
        [JsonProperty("stid")]
        public string STID { get; set; } = null;

        [JsonProperty("uuid")]
        public string UUID { get; set; } = "";

        [JsonProperty("parentUUID")]
        public string ParentUUID { get; set; } = "";

        [JsonProperty("hash")]
        public string Hash { get; set; } = "";

        /// <summary>
        /// UserProfile, Location and Data are created by their initializers, so they are non-null
        /// on a new object, while VideoReview has no initializer and is null until assigned.
        /// </summary>
        [JsonProperty("userProfile")]
        public SubProfile UserProfile { get; set; } = new SubProfile();
        // type of tester used to describe whether a test was taken by and individual without a router in iOS app (B2B) 
        //or one by a healthcare professional (B2C) in which case there will be a record of the home user's parent UUID
        [JsonProperty("testerType")]
        public string TesterType { get; set; } = "B2B";


        [JsonProperty("profileType")]
        public ProfileType ProfileType { get; set; }

        /// <summary>
        /// Defaults to "SelfDeclaration"; TesterType's default of "B2B" is set just above.
        /// </summary>
        [JsonProperty("validationType")]
        public string ValidationType { get; set; } = "SelfDeclaration";


        [JsonProperty("location")]
        public TestLocation Location { get; set; } = new TestLocation();

        [JsonProperty("data")]
        public TestImportData Data { get; set; } = new TestImportData();

        /// <summary>
        /// Starts null, not empty, unlike most string fields in this class.
        /// </summary>
        [JsonProperty("twelveDigitReference")]
        public string TwelveDigitReference { get; set; } = null;

        [JsonProperty("processed")]
        public bool Processed { get; set; } = true;

        [JsonProperty("watermark")]
        public bool Watermark { get; set; } = false;
        [JsonProperty(PropertyName = "testProgress")]
        public string TestProgress { get; set; } = "";

        /// <summary>
        /// The C# property is lowercase, unlike its neighbours, but the attribute still writes the
        /// key "mobileType", so renaming it does not change the JSON.
        /// </summary>
        [JsonProperty(PropertyName = "mobileType")]
        public string mobileType { get; set; } = "iOS";
        [JsonProperty(PropertyName = "appVersion")]
        public string AppVersion { get; set; } = "0";

        [JsonProperty("controlUrl")]
        public string ControlUrl { get; set; } = "";

        [JsonProperty("passportRequired")]
        public bool PassportRequired { get; set; } = false;

        [JsonProperty("controlDelayActive")]
        public bool ControlDelayActive { get; set; } = false;

        [JsonProperty("resultAI")]
        public string ResultAI { get; set; } = ".";

        [JsonProperty("readyForTestPhoto")]
        public bool ReadyForTestPhoto { get; set; }

        /// <summary>
        /// These timestamps and the ones below have no initializer, so any left unset serialize as
        /// the default DateTimeOffset, year 1 with zero offset.
        /// </summary>
        [JsonProperty("dtControlUtc")]
        public DateTimeOffset DtControlUtc { get; set; }

        [JsonProperty("dtTestImageUtc")]
        public DateTimeOffset DtTestImageUtc { get; set; }

        [JsonProperty("dtUtc")]
        public DateTimeOffset DtUtc { get; set; }

        [JsonProperty("dtUtcUpdated")]
        public DateTimeOffset DtUtcUpdated { get; set; }

        [JsonProperty("videoReview")]
        public VideoReview VideoReview { get; set; }

        /// <summary>
        /// VideoSessionID and VideoArchiveID have no initializer and are null until assigned,
        /// unlike the empty-string defaults elsewhere in this class.
        /// </summary>
        [JsonProperty("videoSessionID")]
        public string VideoSessionID { get; set; }

        [JsonProperty("videoArchiveID")]
        public string VideoArchiveID { get; set; }

        [JsonProperty("videoProcessingRequired")]
        public bool VideoProcessingRequired { get; set; }
    }
}
