/*
 * Keeps app-wide mutable state in public static fields that any code can read or overwrite: device
 * and screen details, push token, the latest test result, consultation and calling session data,
 * script history and the chosen pharmacy.
 */
using bridaNia.Api.Models;
using System.Collections.Generic;
using Xamarin.Essentials;
using Device = Xamarin.Forms.Device;

namespace bridaNia
{
    public static class StaticData
    {
        public  static int NotificationCountdown = -1;
        public static string AndroidIMEI = "";
        public static int _UploadProgress = 50;
        public static string pushToken = "";
        public static MobileAppType AppType = MobileAppType.User;
        public static string TestResultID = "";
        public static string AcuityAppointmentID = "";
        public static TestResult _LastTestResult = null;
        public static string _CertificateUrlToShow = "";
        public static bool isIphoneX = false;
        public static PhoneType Phone = PhoneType.iPhone;
        public static int screenHeight = -1; 
        public static int screenWidth = -1;
        public static bool _AwaitingSmsVerification = false;
        public static bool _BusyTakingPhotograph = false;
        public static bool AndroidPhotoRequired = false;
        public static string msg_to_send = "";

        public static string callingUUID = ""; 
        /// <summary>
        /// callingUser, _history and _selectedPharmacy start as non-null objects, while
        /// currentConsultation and _LastTestResult start as null, so only the latter need a null
        /// check before first assignment.
        /// </summary>
        public static User callingUser = new User(); 
        public static string consultationID = ""; 
        public static Consultation currentConsultation = null; 
        public static string sessionID = ""; 
        public static string DrCalled = "";

        public static List<Script> _history = new List<Script>(); 
        /// <summary>
        /// Starts as an Org whose Name reads as a prompt to pick a pharmacy, so the field is never
        /// null before a selection.
        /// </summary>
        public static Org _selectedPharmacy = new Org() { Name = "Tap to select pharmacy", Logo="" };
    }
}
