/*
 * Declares two enumerations: one names phone models and one names the kinds of mobile app. Only
 * the app kind pins its members to fixed numbers.
 */
using System.Net.Http;
using Acr.UserDialogs;
using bridaNia.Api.Models;
using bridaNia.Services;
using bridaNia.ViewModels;
using Newtonsoft.Json;
using Plugin.FirebasePushNotification;
using Plugin.XamarinFormsSaveOpenPDFPackage;
using PropertyChanged;
using Refit;
using Syncfusion.Licensing;
using Syncfusion.SfPdfViewer.XForms;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;
using Xamarin.Essentials;
using Plugin.LatestVersion;
using DeviceInfo = Xamarin.Essentials.DeviceInfo;
using Application = Xamarin.Forms.Application;
using Serilog;

namespace bridaNia
{
    public enum PhoneType
    {
        iPhone,
        iPhoneX,
        iPhone11
    }
    public enum MobileAppType
    {
        /// <summary>
        /// Numbering starts at 1, so a default-initialized MobileAppType (value 0) matches neither
        /// named member.
        /// </summary>
        User = 1,
        Doctor = 2
    }

}
