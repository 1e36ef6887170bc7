using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace bridaNia.Api.Models
{
    /// <summary>
    /// Header DB record class for a 'Device'
    /// N.B.: This is a device ITSELF used  BY A HUMAN. IoT device 'Things' are not what this is about - it's entirely human-orientated, and since the
    /// most recent user of PCR direct has sorted it so that IoT is more of a filter in place than a major player now, so will probably be lost in
    /// somewhere around 2 years
    /// </summary>
    public class Device
    {
        /// <summary>
        /// (User)Device ID - no need ofr sores if its  simply a value rather than a database ID
        /// </summary>
        [JsonProperty("udid")]
        public string UDID { get; set; }

        /// <summary>
        /// Starts as Undefined until the JSON gives a type.
        /// </summary>
        [JsonProperty("type")]
        public DeviceType Type { get; set; } = DeviceType.Undefined;

        //There could be multiple senders to a user, e.g. his doctor, his clinic (and device needs to be muted for it. 
        // So much for 'One Device per person' - suck it up, it's still the owner that needs to get them to shut up!

        [JsonProperty(PropertyName = "deviceStatus")]
        public DeviceStatus DeviceStatus { get; set; } = DeviceStatus.Undefined;

        /// <summary>
        /// Defaults to empty rather than null.
        /// </summary>
        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; } = "";

        // encrypted JSON of database or management platform stuff about this device e.g. (currently non-encrypted)
        [JsonProperty("deviceMeta")]
        public List<Meta> DeviceMeta { get; set; } = new List<Meta>();

        /// <summary>(Authenticated) User ID of the current user
        /// This may change, so the refresh token is what is stored for this device.
        /// There is no need to have him login every single session unless he chooses to log out
        /// </summary>
        [JsonProperty(PropertyName = "currentUsid")]
        public string CurrentUSID { get; set; } = "";

        /// <summary>
        /// Defaults to false, so a device is unmuted unless the JSON says otherwise.
        /// </summary>
        [JsonProperty("muted")]
        public bool Muted { get; set; }

        /// <summary>
        /// Not nullable; an unset value reads as year 1.
        /// </summary>
        [JsonProperty(PropertyName = "dtUtcModified")]
        public DateTimeOffset DtUtcModified { get; set; }
    }
}
