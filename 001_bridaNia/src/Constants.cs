/*
 * Holds app-wide settings as public static fields, grouped as feature switches, service endpoints,
 * storage connection strings and a set of UAT_ switches and overrides.
 */
using Xamarin.Forms;

namespace bridaNia
{
    public static class Constants
    {
        /// <summary>
        /// These are plain static fields, not const or readonly, so any code can change them at
        /// runtime and the values here only hold until then.
        /// </summary>
        public static bool GP_Functionality_Enabled_For_Build = false;
        public static bool DocEnabled = false;
        public static bool Lite = true;
        public static string Region = "";
        public static string ApiUrl = "https://healthapi.example/api/v2";
        /// <summary>
        /// Both storage settings use the semicolon-separated key=value connection string format of
        /// Azure Storage.
        /// </summary>
        public static string ProfileStorageConnectionString = "DefaultEndpointsProtocol=https;AccountName=samplestorageaccount;AccountKey=YOUR_ACCOUNT_KEY;EndpointSuffix=core.windows.net";
        public static string ScriptStorageConnectionString = "DefaultEndpointsProtocol=https;AccountName=samplestorageaccount;AccountKey=YOUR_ACCOUNT_KEY;EndpointSuffix=core.windows.net";
        public static string SelfTestStorageUrl = "https://blobstore.example/testimage/";
        public static string SelfTestStorageSas = "YOUR_SAS_TOKEN";
        public static string FaceApiUrl = "https://face-detect.example/face/v1.0/detect";
        public static bool InPreAPIUpdatePeriod = false;

        /// <summary>
        /// Every UAT_ boolean starts as false here.
        /// </summary>
        public static bool UAT_FakeImport = false;
        public static string UAT_BarcodeOverride = "";
        public static bool UAT_Generate_RandomQR = false;
        public static bool UAT_IgnoreOrderTypeValidation = false;
        public static bool UAT_IgnoreOrderNumberValidation = false;

        public static bool UAT_Ignore2FARequestForTesting = false;
    }
}
