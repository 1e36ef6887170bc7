/*
 * Serves as the application root. On construction it sets up logging and version tracking,
 * registers the component license and clears the stored user, then chooses the first page and
 * wires the Firebase push handlers. Push payloads and the comma-separated string messages reaching
 * SR_OnMessageReceived become payload-less MessagingCenter broadcasts, and any IDs are parked in
 * StaticData or Preferences for subscribers to read. The page is chosen from the "CurrentUser"
 * preference: empty shows the landing page, otherwise the primary role picks one of two
 * master-detail layouts through SwitchToPage. Logout messages remove that preference before page
 * selection runs again.
 */
using bridaNia.Views;
using bridaNia.Helpers;
using bridaNia.Api.Models;
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Device = Xamarin.Forms.Device;
using Xamarin.Forms.Xaml;

using System.Linq;
using Newtonsoft.Json;
using Serilog;

using bridaNia.Api;
using Refit;
using Syncfusion.Licensing;

using Plugin.FirebasePushNotification;
using Xamarin.Essentials;
using System.Net.Http.Headers;

namespace bridaNia
{
    public partial class App : Application
    {
        /// <summary>
        /// Hold the patient layout's menu and dashboard; SwitchToPage("mainpage") sets them and
        /// DetermineStartupPage nulls them when it falls back to the landing page.
        /// </summary>
        private MainMenuPage menuPage;
        private DashboardPageV3 dashPage;

        protected static IServiceProvider ServiceProvider { get; set; }

        /// <summary>
        /// Only the most recent "gcm.message_id" is kept, so only an immediate repeat is dropped; a
        /// sequence A, B, A still delivers A twice.
        /// </summary>
        string _lastFireBaseMessageID = "";
        public App()
        {
            
                        // Constants.Lite is set for iOS before anything below reads it.
                        if (Xamarin.Essentials.DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.iOS)
            {
                Constants.Lite = false;
            }
            
            // InitSerilog is async void and awaits the UUID first, so the constructor carries on
            // and early log calls reach whatever Log.Logger was already set.
            InitSerilog();
            VersionTracking.Track();
            Syncfusion.Licensing.SyncfusionLicenseProvider.RegisterLicense("YOUR-SYNCFUSION-LICENSE-KEY");
            
            
            // Clear with a name argument empties the preference store of that shared name, while
            // the reads and removals below use the key "CurrentUser" in the default store.
            Preferences.Clear("CurrentUser");
            // XAML resources must be loaded before any page below is built.
            InitializeComponent();

            // Subscriptions are registered before the first page exists, so a Logout sent from it
            // is always caught.
            SubscribeMC();
            DetermineStartupPage();

            // The refreshed token is only stored in StaticData.pushToken; other code must read it
            // from there.
            CrossFirebasePushNotification.Current.OnTokenRefresh += (s, p) =>
            {
                StaticData.pushToken = p.Token;
                Logger.DebugMsg("Acquired Push Token:" + p.Token);
            };
            CrossFirebasePushNotification.Current.OnNotificationReceived += (s, p) =>
            {

                // A duplicate ID returns from the handler before a notification is built, so it
                // raises no messages and changes no preference.
                foreach (var data in p.Data)
                {
                    if (data.Key == "gcm.message_id")
                    {
                        if (_lastFireBaseMessageID == data.Value.ToString())
                        {
                            return;//to stop double deliver of push.
                        }
                        _lastFireBaseMessageID = data.Value.ToString();
                    }
                }

                // Each received push is stamped with local time and the current user's UUID before
                // its fields are filled.
                var Notification = new Api.Models.AppNotification();
                Notification.DT = DateTimeOffset.Now;
                Notification.UUID = UserMethods.GetUserUUID();
                // iOS payloads carry title and body under "aps.alert.title" and "aps.alert.body";
                // the Android branch reads plain "title" and "body".
                if (Xamarin.Essentials.DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.iOS)
                {
                    foreach (var data in p.Data)
                    {
                        if (data.Key == "aps.alert.title")
                        {
                            Notification.Title = data.Value.ToString();
                        }
                        if (data.Key == "aps.alert.body")
                        {
                            Notification.Body = data.Value.ToString();
                        }
                        // Values, not keys, are compared, so any entry whose value is
                        // "ScanInProgress" triggers the broadcast, once for each matching entry.
                        if (data.Value.ToString() == "ScanInProgress")
                        {
                            Xamarin.Forms.MessagingCenter.Send<App>(this, "ScanInProgress");
                        }
                        // Payload entries are searched again for the appointment ID, here under
                        // "body" and on Android under "data_body". StaticData is written before
                        // the send so subscribers can read the ID when the message arrives.
                        if (data.Value.ToString() == "AcuityUpdate")
                        {
                            foreach (var d in p.Data)
                            {
                                if (d.Key == "body")
                                {
                                    StaticData.AcuityAppointmentID = d.Value.ToString();
                                    Xamarin.Forms.MessagingCenter.Send<App>(this, "AcuityAppointmentUpdate");
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The inner try only guards the title and body reads for one entry; the outer
                    // try catches failures in the dispatch checks, which would end the loop for
                    // the remaining entries.
                    try
                    {
                        foreach (var data in p.Data)
                        {
                            try
                            {
                                if (data.Key == "title")
                                {
                                    Notification.Title = data.Value.ToString();
                                }
                                if (data.Key == "body")
                                {
                                    Notification.Body = data.Value.ToString();
                                }


                            }
                            catch (Exception Exc)
                            {
                                Logger.Exception(Exc, "Android Push Data[] Exception");
                            }
                            if (data.Value.ToString() == "ScanInProgress")
                            {
                                Xamarin.Forms.MessagingCenter.Send<App>(this, "ScanInProgress");
                            }
                            if (data.Value.ToString() == "AcuityUpdate")
                            {
                                foreach (var d in p.Data)
                                {
                                    if (d.Key == "data_body")
                                    {
                                        StaticData.AcuityAppointmentID = d.Value.ToString();
                                        Xamarin.Forms.MessagingCenter.Send<App>(this, "AcuityAppointmentUpdate");
                                    }
                                }
                            }
                            // Test-result pushes are only recognised in the Android branch; the ID
                            // goes to StaticData.TestResultID before "TestResultIncoming" is sent.
                            if (data.Value.ToString() == "TestResultIn")
                            {
                                foreach (var d in p.Data)
                                {
                                    if (d.Key == "data_body")
                                    {
                                        StaticData.TestResultID = d.Value.ToString();
                                        Xamarin.Forms.MessagingCenter.Send<App>(this, "TestResultIncoming");
                                    }
                                }
                            }

                        }
                    }
                    catch (Exception Exc)
                    {
                        Logger.Exception(Exc, "Android ErrorProcessing Push");
                    }
                }
                try
                {
                    // A notification is stored only when its Title differs from the empty string.
                    // It is saved as JSON under "AppNotification" because the message carries no
                    // payload, so subscribers read it back from Preferences.
                    if (Notification.Title != "")
                    {
                        Preferences.Set("AppNotification", JsonConvert.SerializeObject(Notification));
                        Xamarin.Forms.MessagingCenter.Send<App>(this, "AppNotification");
                    }
                }
                catch (Exception Exc)
                {

                }
            };

            CrossFirebasePushNotification.Current.OnNotificationOpened += (s, p) =>
            {
                

            };
        }

        public async void CalculateBasicAuth()
        {

        }

        /// <summary>
        /// Setup log to go to all specified outputs
        /// </summary>
        async void InitSerilog()
        {
            try
            {
                // The UUID is awaited first so it can be attached as a property to every event
                // logged afterwards.
                var UUID = await UserMethods.GetUserUUIDAsync();
                var OSDescription = "Android";
                if (Xamarin.Essentials.DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.iOS)
                {
                    OSDescription = "iOS";
                }
                // The environment tag comes only from the API URL: any URL containing "prod" in
                // any case gives PROD, everything else DEV.
                string Environment = "DEV";
                if (Constants.ApiUrl.ToLower().Contains("prod"))
                {
                    Environment = "PROD";
                }
                // Each call replaces the global Log.Logger, so calls from SwitchToPage after login
                // pick up the current UUID. Events below Information level are dropped.
                Serilog.Log.Logger = new LoggerConfiguration()
                    .Enrich.WithProperty("Project", "bridaNiaUK")
                    .Enrich.WithProperty("Environment", Environment)
                    .Enrich.WithProperty("Application", "bridaNiaUK.Mobile")
                    .Enrich.WithProperty("OS", OSDescription)
                    .Enrich.WithProperty("UUID", UUID)
                    .MinimumLevel.Information()
                    .WriteTo.Seq("http://www.obvilor.com:5341")
                    .CreateLogger();
            }
            catch (Exception Exc)
            {

            }
        }

        /// <summary>
        /// Subscribe to messages from controls
        /// </summary>
        async void SubscribeMC()
        {
            // For the MainMenuPage sender, page selection runs again only when the app type is
            // User. Otherwise the preference is removed but the current page stays on screen.
            MessagingCenter.Subscribe<MainMenuPage>(this, "Logout", (sender) =>
            {
                if (StaticData.AppType == MobileAppType.User)
                {
                    Preferences.Remove("CurrentUser");
                    DetermineStartupPage();
                }
                else
                {
                    Preferences.Remove("CurrentUser");

                }
            });
            // The other three senders always remove the user and run page selection again. The
            // removal has to come first, or DetermineStartupPage would find the user still stored.
            MessagingCenter.Subscribe<MainMenuPageD>(this, "Logout", (sender) =>
            {
                Preferences.Remove("CurrentUser");
                DetermineStartupPage();

            });
            MessagingCenter.Subscribe<DashboardPageV3>(this, "Logout", (sender) =>
            {
                Preferences.Remove("CurrentUser");
                 
                DetermineStartupPage();                                
            });
            MessagingCenter.Subscribe<DrDashboardPage>(this, "Logout", (sender) =>
            {
                Preferences.Remove("CurrentUser");
                DetermineStartupPage();
            });
        }


        private async void DetermineStartupPage()
        {
            // The empty default makes a missing key count as logged out.
            if (Preferences.Get("CurrentUser", "") == "")
            {
                // Dropping the patient pages here leaves the fields non-null only while that
                // layout is shown.
                dashPage = null;
                menuPage = null;
                var navPage = new NavigationPage(new LandingPage(this))
                {
                    BarBackgroundColor = Color.FromHex("#143D69"),
                    BarTextColor = Color.White
                };
                navPage.BackgroundColor = Color.FromHex("#143D69");
                MainPage = navPage;
                return;
            }
            else
            {
                // Patient and Proxy roles get the "mainpage" layout and every other role gets
                // "mainpageD". Only the first path is wrapped in a try, so errors in the second go
                // up to this async void method.
                var CurrentUser = await UserMethods.GetCurrentUserAsync();
                if (CurrentUser.PrimaryRole.Role == Role.Patient ||
                    CurrentUser.PrimaryRole.Role == Role.Proxy)
                {
                    try
                    {
                        SwitchToPage("mainpage");
                        
                    }
                    catch (Exception Exc)
                    {
                        Logger.Exception(Exc, "Error opening mainpage");
                    }
                }
                else
                {
                    SwitchToPage("mainpageD");
                }
            }
        }

        public async void SwitchToPage(string dest)
        {
            System.Console.WriteLine("==========SwitchToPage:" + dest);
            // The destination is lower-cased before comparison, so "mainpageD" matches
            // "mainpaged"; an unknown value changes nothing.
            if (dest.ToLower() == "mainpage")
            {
                try
                {
                    // Logging is set up again here so events after login carry the signed-in
                    // user's UUID.
                    InitSerilog();
                    menuPage = new MainMenuPage() { Title = "bridaNia" };
                    menuPage.BackgroundColor = Color.FromHex("#0269a4");

                    dashPage = new DashboardPageV3();

                    // The menu is the master and the dashboard sits inside a NavigationPage as the
                    // detail, giving it a navigation bar.
                    MasterDetailPage mPage = new MasterDetailPage
                    {
                        Master = menuPage,
                        Detail = new NavigationPage(dashPage)
                        {
                            BarTextColor = Color.White,
                            BarBackgroundColor = Color.FromHex("#143D69")

                        }
                    };

                    mPage.Detail.BackgroundColor = Color.FromHex("#143D69");
                    Application.Current.MainPage = mPage;
                }
                catch (Exception Exc)
                {
                    Logger.Exception(Exc, "Error switching to MainPage");
                }
            }
            else if (dest.ToLower() == "mainpaged")
            {
                InitSerilog();
                // This menu is a local, so unlike the patient layout no field keeps a reference to
                // the pages.
                var menuPageD = new MainMenuPageD() { Title = "bridaNia" };
                menuPageD.BackgroundColor = Color.Black;
                DrDashboardPage drDashboard = new DrDashboardPage();

                MasterDetailPage mPageD = new MasterDetailPage
                {
                    Master = menuPageD,

                    Detail = new NavigationPage(drDashboard)
                    {
                        BarTextColor = Color.White,
                        BarBackgroundColor = Color.FromHex("#143D69")
                    }
                };
                mPageD.Detail.BackgroundColor = Color.FromHex("#143D69");
                Application.Current.MainPage = mPageD;
            }

        }


        /// <summary>
        /// OnStart does nothing; OnSleep and OnResume below only write debug log lines.
        /// </summary>
        protected override void OnStart()
        {

        }

        protected override void OnSleep()
        {
            Logger.DebugMsg("AppSleep()");
        }


        protected override void OnResume()
        {
            Logger.DebugMsg("AppResuming()");
        }



        //************************* SignalR:

        public async void InitSRClient()
        {
        }

        public async void DisconnectSRClient()
        {
        }

        public async void ReconnectSRClient()
        {
        }

        public void SR_OnMessageReceived(object sender, String e)
        {
            // Work moves to the main thread because subscribers to these messages change the UI
            // and the page switches below replace MainPage.
            Device.BeginInvokeOnMainThread(() =>
            {


                if (e == "ShowTestResultIncoming")
                {
                    Xamarin.Forms.MessagingCenter.Send<App>(this, "TestResultIncoming");
                }

                if (e == "StatusUpdated")
                {
                    Xamarin.Forms.MessagingCenter.Send<App>(this, "DrStatusUpdated");
                }

                if (e == "onlinestatusupdated")
                {
                    Xamarin.Forms.MessagingCenter.Send<App>(this, "OnlineStatusUpdated");
                }
                

                // The expected form is "CallNormal,<uuid>,<consultationID>". For example,
                // "CallNormal,u1,42" received by user u1 sets consultationID to "42" and sends
                // "CallNormal"; the same string is ignored by other users.
                if (e.StartsWith("CallNormal"))
                {
                    var Arr = e.Split(',');
                    if (Arr[1] == UserMethods.GetUserUUID())
                    {
                        StaticData.consultationID = Arr[2];

                        Xamarin.Forms.MessagingCenter.Send<App>(this, "CallNormal");
                    }
                }
                // This uses the same three-field layout as CallNormal but sends "CallAccepted".
                if (e.StartsWith("CallAccepted"))
                {
                    var Arr = e.Split(',');
                    if (Arr[1] == UserMethods.GetUserUUID())
                    {
                        StaticData.consultationID = Arr[2];
                        Xamarin.Forms.MessagingCenter.Send<App>(this, "CallAccepted");
                    }
                }
                // "CallCompletedD" also starts with "CallCompleted", so it is excluded here.
                // Without that, a D message would also switch to the patient layout.
                if (e.StartsWith("CallCompleted") && !e.StartsWith("CallCompletedD"))
                {
                    if (e.Split(',')[1] == UserMethods.GetUserUUID())
                    {
                        // SwitchToPage has no await, so the new layout is already in place when
                        // "CallCompleted" is sent.
                        SwitchToPage("mainpage");

                        Xamarin.Forms.MessagingCenter.Send<App>(this, "CallCompleted");
                    }
                    
                }
                // The second-layout variant reads only the UUID field, switches to "mainpageD",
                // then sends "CallCompletedD".
                if (e.StartsWith("CallCompletedD"))
                {
                    if (e.Split(',')[1] == UserMethods.GetUserUUID())
                    {
                        SwitchToPage("mainpageD");
                       Xamarin.Forms.MessagingCenter.Send<App>(this, "CallCompletedD");
                    }
                    
                }
            });
        }


    }
}
