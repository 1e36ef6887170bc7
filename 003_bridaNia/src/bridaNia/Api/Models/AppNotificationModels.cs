/*
 * Defines payloads for push notifications, SMS and two-factor verification, plus records for
 * stored and in-app notifications, all as Newtonsoft.Json-annotated classes whose key strings set
 * the wire names. The push classes nest: an outer message with a "to" target wraps content
 * objects. Every nested object is created by its initializer, so a freshly built message
 * serializes complete, with defaults such as priority "high" and collapse key "type_a", before any
 * field is set.
 */
using Newtonsoft.Json;
using System;

namespace bridaNia.Api.Models
{
    /// <summary>
    /// Carries its text only under "data", with no "notification" object, unlike
    /// AndroidPushNotification, which sends both.
    /// </summary>
    public class AndroidDataNotification
    {
        [JsonProperty(PropertyName = "to")]
        public string To { get; set; } = "";

        [JsonProperty(PropertyName = "collapse_key")]
        public string CollapseKey { get; set; } = "type_a";

        [JsonProperty(PropertyName = "data")]
        public AndroidPushNotificationData Data { get; set; } = new AndroidPushNotificationData();
    }
    /// <summary>
    /// Holds the title and body twice, as title/body and as data_title/data_body; each pair is set
    /// independently and starts empty.
    /// </summary>
    public class AndroidPushNotificationData
    {
        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; } = "";

        [JsonProperty(PropertyName = "body")]
        public string Body { get; set; } = "";

        [JsonProperty(PropertyName = "data_title")]
        public string DataTitle { get; set; } = "";

        [JsonProperty(PropertyName = "data_body")]
        public string DataBody { get; set; } = "";

        [JsonProperty(PropertyName = "content_available")]
        public bool ContentAvailable { get; set; } = true;

        [JsonProperty(PropertyName = "priority")]
        public string Priority { get; set; } = "high";
    }

    /// <summary>
    /// Pairs a display block under "notification" with a block under "data". The data block's
    /// content_available defaults to false while the notification block's defaults to true, so the
    /// two differ unless set.
    /// </summary>
    public class AndroidPushNotification
    {
        [JsonProperty(PropertyName = "to")]
        public string To { get; set; } = "";

        [JsonProperty(PropertyName = "collapse_key")]
        public string CollapseKey { get; set; } = "type_a";

        [JsonProperty(PropertyName = "notification")]
        public AndroidPushNotificationContent Notification { get; set; } = new AndroidPushNotificationContent();

        [JsonProperty(PropertyName = "data")]
        public AndroidPushNotificationNoData Data { get; set; } = new AndroidPushNotificationNoData();
    }

    /// <summary>
    /// Same five keys and defaults as PushNotificationContent, kept as its own type for the Android
    /// message.
    /// </summary>
    public class AndroidPushNotificationContent
    {
        [JsonProperty(PropertyName = "sound")]
        public string Sound { get; set; } = "default";

        [JsonProperty(PropertyName = "body")]
        public string Body { get; set; } = "";

        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; } = "";

        [JsonProperty(PropertyName = "content_available")]
        public bool ContentAvailable { get; set; } = true;

        [JsonProperty(PropertyName = "priority")]
        public string Priority { get; set; } = "high";
    }

    /// <summary>
    /// Has no title or body keys, only data_title and data_body, so text meant for this block must
    /// go into those two fields.
    /// </summary>
    public class AndroidPushNotificationNoData
    {
        [JsonProperty(PropertyName = "content_available")]
        public bool ContentAvailable { get; set; } = false;

        [JsonProperty(PropertyName = "sound")]
        public string Sound { get; set; } = "default";

        [JsonProperty(PropertyName = "data_title")]
        public string DataTitle { get; set; } = "";

        [JsonProperty(PropertyName = "data_body")]
        public string DataBody { get; set; } = "";

        [JsonProperty(PropertyName = "priority")]
        public string Priority { get; set; } = "high";
    }

    public class AppNotification  //individual notification push through the app notifications channel
    {
        [JsonProperty(PropertyName = "dt")]
        public DateTimeOffset DT { get; set; }

        [JsonProperty(PropertyName = "uuid")]
        public string UUID { get; set; } = "";    // the person's device ID that'll be notified

        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; } = "";

        [JsonProperty(PropertyName = "body")]
        public string Body { get; set; } = "";
    }

    public class NotificationItem
    {
        [JsonProperty(PropertyName = "dt")]
        public DateTimeOffset DT { get; set; }    // time this notification record was added to the database

        [JsonProperty(PropertyName = "niid")]
        public string NIID { get; set; } = "";  // notification ID code

        [JsonProperty(PropertyName = "uuid")]
        public string UUID { get; set; } = "";  // target UUID

        [JsonProperty(PropertyName = "hash")]
        public string Hash { get; set; } = "";  // target hash - not cleared by App on Clear

        [JsonProperty(PropertyName = "purpose")]
        public string Purpose { get; set; } = "";

        [JsonProperty(PropertyName = "m1")]
        public string M1 { get; set; } = "";    // notification info - a link, or a number, or symbol, etc

        [JsonProperty(PropertyName = "m2")]
        public string M2 { get; set; } = "";    // notification subtype

        [JsonProperty(PropertyName = "m3")]
        public string M3 { get; set; } = "";    // notification info
    }

    /// <summary>
    /// Notification and Data share one content type but are two separate instances from their
    /// initializers, so setting Notification.Title does not change Data.Title. Both blocks
    /// serialize with the same five keys.
    /// </summary>
    public class PushNotification
    {
        [JsonProperty(PropertyName = "to")]
        public string To { get; set; } = "";

        [JsonProperty(PropertyName = "notification")]
        public PushNotificationContent Notification { get; set; } = new PushNotificationContent();

        [JsonProperty(PropertyName = "data")]
        public PushNotificationContent Data { get; set; } = new PushNotificationContent();
    }
    public class PushNotificationContent
    {
        [JsonProperty(PropertyName = "sound")]
        public string Sound { get; set; } = "default";

        [JsonProperty(PropertyName = "body")]
        public string Body { get; set; } = "";

        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; } = "";

        [JsonProperty(PropertyName = "content_available")]
        public bool ContentAvailable { get; set; } = true;

        [JsonProperty(PropertyName = "priority")]
        public string Priority { get; set; } = "high";
    }

    /// <summary>
    /// The C# names differ from the JSON keys, which are "to" and "text". CellNumber has no
    /// initializer, so it is null until an array of numbers is assigned.
    /// </summary>
    public class SMS
    {
        [JsonProperty(PropertyName = "to")]
        public string[] CellNumber { get; set; }

        [JsonProperty(PropertyName = "text")]
        public string TextMessage { get; set; } = "";
    }

    /// <summary>
    /// Every field here and in TwoFactorResponse starts as an empty string, so an unset field
    /// serializes as "" rather than null.
    /// </summary>
    public class TwoFactorRequest
    {
        [JsonProperty(PropertyName = "uuid")]
        public string UUID { get; set; } = "";

        [JsonProperty(PropertyName = "mobileNumber")]
        public string MobileNumber { get; set; } = "";

        [JsonProperty(PropertyName = "emailAddress")]
        public string EmailAddress { get; set; } = "";
    }

    public class TwoFactorResponse
    {
        [JsonProperty(PropertyName = "mobileNumber")]
        public string MobileNumber { get; set; } = "";

        [JsonProperty(PropertyName = "verificationCode")]
        public string VerificationCode { get; set; } = "";
    }
}
