/*
 * Holds a single gender name that Newtonsoft.Json reads from and writes to JSON.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Plugin.Media;
using Plugin.Media.Abstractions;

using System.Net.Mail;
using Newtonsoft.Json;

using bridaNia.ViewModels;
using bridaNia.Models;

using Syncfusion.SfBusyIndicator.XForms;

using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Specialized;
using Azure.Storage.Sas;
using Azure.Storage;

using static Syncfusion.SfBusyIndicator.XForms.SfBusyIndicator;
using Xamarin.Essentials;

namespace bridaNia.Views
{
    public class Gender
    {
        /// <summary>
        /// Maps to the JSON key genderName; if that key is absent, the property keeps its
        /// empty-string default instead of becoming null.
        /// </summary>
        [JsonProperty("genderName")]
        public string GenderName { get; set; } = "";
    }
}
