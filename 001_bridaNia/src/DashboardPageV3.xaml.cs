/*
 * Builds the patient dashboard: it loads the current user, sets region and feature flags, picks
 * which buttons and panels show (Lite versus full build, UK versus SA), and slides the panels into
 * view. It shows the latest processed test result for the account holder or a selected
 * sub-profile. It also polls for a push token, for completed consultations and for app
 * notifications. _TestResults is shared state: FetchAndStoreTestResults replaces it with results
 * ordered newest first, and ShowLastTestStatusForUser reads it in that order. AnimateOut must set
 * the start positions before AnimateIn moves the views to their resting state.
 */
using bridaNia.Api.Models;
using bridaNia.Helpers;
using bridaNia.Services;
using bridaNia.Views.Patient;
using bridaNia.Views.Patient.Popups;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;
using NavigationPage = Xamarin.Forms.NavigationPage;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace bridaNia
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class DashboardPageV3 : ContentPage
    {
        /// <summary>
        /// Set to true only after UpdateUserAndProfileImageFromBackend has refreshed the user and
        /// region.
        /// </summary>
        public bool userModelUpdated = false;
        public double lblHeaderY = 136;
      
        private List<User> _docs = new List<User>();
        /// <summary>
        /// Replaced as a whole by FetchAndStoreTestResults and kept ordered by TestedDate, newest
        /// first, so the first processed match found in a scan is the latest one.
        /// </summary>
        private List<TestResult> _TestResults = new List<TestResult>();
        private AcuityAppointment _NextAppointment = null;
        private bool _HasPromptedForProfileImage = false;
        private bool _IsShowingAppointment = false;
        private DateTimeOffset _DateTimeLoggedIn;
        private bool _BannerUpdateRequired = true;
        private bool _SelfTestDisplayAlertShowing = false;
        private bool _hasUpdatedPushToken = false;
        private bool _busyCancellingTest = false;
        /// <summary>
        /// When null, the status banner shows the account holder's results; otherwise it shows this
        /// sub-profile's results, matched by UUID.
        /// </summary>
        private SubProfile SelectedSubProfile = null;

        private AppNotification _AppNotification = new AppNotification() { Body = "NO MESSAGES", DT = DateTimeOffset.Now };
        /// <summary>
        /// Counts the one-second ticks in StartTimer and is reset to 0 each time SetAppNotification
        /// runs.
        /// </summary>
        private int _AppNotificationTimer = 0;
        private bool _DashboardIsShowing = true;
        /// <summary>
        /// Keeps the consultation polling timer alive; clearing it makes the next tick return
        /// false, which stops the timer.
        /// </summary>
        private bool _waitingForCompletedConsultation;

        public DashboardPageV3()
        {
            // Must run first, because every step below reads or changes named XAML elements.
            InitializeComponent();
            // This call is not awaited, so the constructor continues as soon as the method reaches
            // its first await, before the user has loaded.
            SetInitialUserAndDocConfigOnStartup();

            // Places the panel 250 units down and sets every button's scale to 0 at once, with no
            // delay, so AnimateIn has start positions to animate from.
            AnimateOut(false);
            MainGrid.BindingContext = this;
            NavigationPage.SetHasNavigationBar(this, false);
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetLargeTitleDisplay(LargeTitleDisplayMode.Never);
            _DateTimeLoggedIn = DateTimeOffset.Now;

            _AppNotificationTimer = 0; 

            SetupForPhoneModel();
 
            // The Lite build hides the status labels and QR button; the full build chooses its
            // buttons by the user's region.
            if (Constants.Lite == true)
            {
                SetupForLite();
            }
            else
            {
                SetupForNonLite();
            }

            InitGR();

            SubscribeMC();

            // Both timers start here, so they run for the whole life of the page.
            Init_PushTokenUpdate_Timer();
            StartNotificationCheckTimer();
        }

        public async void Init_CheckForCompletedConsultations_Timer()
        {
            // The flag is set before the delay so that the timer callback's first check sees it as
            // true.
            _waitingForCompletedConsultation = true;
            // The first check comes 5 s plus the 10 s interval after the call. For example, a call
            // at t=0 checks at t=15 s, then at 25 s and 35 s, until a consultation is found.
            await Task.Delay(5000);
            Device.StartTimer(TimeSpan.FromMilliseconds(10000), () =>
            {
                if (_waitingForCompletedConsultation == true)
                {
                    // Not awaited, so the callback returns true at once, and the 10 s cadence does
                    // not depend on how long the API takes.
                    CheckForCompletedConsultationsAsync();
                    return true;
                }
                else
                {
                    return false;
                }
            });
        }


        private async Task<bool> CheckForCompletedConsultationsAsync()
        {
            var user = await UserMethods.GetCurrentUserAsync();

            // Asks the backend for a consultation of this user that is completed and waiting for
            // acknowledgement; null means none is ready yet.
            var consultation = await ApiService.CheckForCompletedPendingAck(user.UUID);
            if (consultation != null)
            {
                // Cleared before the acknowledgement, so polling stops even if the status update
                // below fails.
                _waitingForCompletedConsultation = false;

                //Mark pending_ack consultation as acknowledged, so that it doesn't get picked up again
                try
                {
                    // A failure here is swallowed, and the completed popup is still shown.
                    await ApiService.SetConsultationStatus(consultation.UCID, ConsultationStatus.Acknowledged);
                }
                catch (Exception ex)
                {

                }

                DisplayConsultationCompletedPopup(consultation);
            }

            // Returns true whether or not a consultation was found.
            return true;

        }

        private async void DisplayConsultationCompletedPopup(Consultation consultation)
        {
            var page = new ConsultationCompletedPopup(consultation);
            // The popup push is not awaited, so this method returns before the popup is on screen.
            Navigation.PushPopupAsync(page);
        }


        private async void Init_PushTokenUpdate_Timer()
        {
            // Checks every 5 s until a push token is available, sends it once, and then returns
            // false to stop the timer.
            Device.StartTimer(TimeSpan.FromMilliseconds(5000), () =>
            {
                if ((_hasUpdatedPushToken == false) && (StaticData.pushToken != ""))
                {
                    UpdatePushTokenAsync();
                    // The flag is set as soon as the update starts, without waiting for its
                    // result, so no second attempt is made on this page.
                    _hasUpdatedPushToken = true;
                    return false;
                }

                return true;
            });
        }

        private async void UpdatePushTokenAsync()
        {
            var response = await UserMethods.UpdateUserPushTokenIfRequired();
        }


        private async void AnimateOut(bool implementDelay = true)
        {
            if (implementDelay == true)
            {
                // OnDisappearing passes true, so the panel is reset 500 ms after the page starts
                // to leave; the constructor passes false to reset at once.
                await Task.Delay(500);
            }


            // Uses the same condition as AnimateIn, so the grid moved down here is the one
            // AnimateIn slides back up.
            if (Constants.DocEnabled == true && Constants.GP_Functionality_Enabled_For_Build == true)
            {
                ConsultingGrid.TranslationY = 250;
                ConsultingGrid.IsVisible = true;
            }
            else
            {
                SelfTestingGrid.TranslationY = 250;
                SelfTestingGrid.IsVisible = true;
            }

            // AnimateIn later bounces the avatar from this 0.8 back to 1.
            gridAvatarUpdated.Scale = 0.8;

            // Every child is reset, hidden ones included, so any button shown later also starts at
            // scale 0.
            foreach (View vw in StackLayoutButtons.Children)
            {
                vw.Scale = 0;
            }
        }

        private async void AnimateIn()
        {
            if (Constants.DocEnabled == true && Constants.GP_Functionality_Enabled_For_Build == true)
            {
                SelfTestingGrid.IsVisible = false;
                ConsultingGrid.IsVisible = true;
                // Slides the grid from TranslationY 250 (set by AnimateOut) to 0 over 350 ms; the
                // buttons wait until it finishes.
                await ConsultingGrid.TranslateTo(0, 0, 350, Easing.CubicIn);
            }                
            else
            {
                ConsultingGrid.IsVisible = false;
                SelfTestingGrid.IsVisible = true;
                await SelfTestingGrid.TranslateTo(0, 0, 350, Easing.CubicIn);
            }

            // i alternates between 0 and 1 across the visible buttons only. With visible A, B and
            // C, A scales over 40 ms, B over 1 ms and C over 40 ms, so the buttons appear in
            // pairs.
            int i = 0;

            foreach (View vw in StackLayoutButtons.Children)
            {
                if (vw.IsVisible == true)
                {
                    if (i == 0)
                    {
                        await vw.ScaleTo(1, 40, Easing.CubicOut);
                        i = i + 1;
                    }
                    else
                    {
                        await vw.ScaleTo(1, 1, Easing.CubicOut);
                        i = 0;
                    }
                }
            }

            // The avatar bounces in last, after every button has finished scaling.
            await gridAvatarUpdated.ScaleTo(1, 500, Easing.BounceOut);
        }

        private async void ShowLastTestStatusForUser()
        {
            // Exceptions from the user lookups or label updates are caught and ignored below,
            // which leaves whatever status was already on screen.
            try
            {
                if (_TestResults.Count > 0)
                {
                    if (Constants.Lite == false)
                    {
                        lblLastTested.IsVisible = true;
                        lblStatus.IsVisible = true;
                    }

                    if (SelectedSubProfile == null)
                    {
                        // The account holder's results are matched by the user's UUID; if none of
                        // them is processed, the labels keep their current values.
                        string UserUUID = await UserMethods.GetUserUUIDAsync();

                        // Because the list is ordered newest first, the first processed match is
                        // the most recent processed result.
                        foreach (TestResult tr in _TestResults)
                        {
                            if (tr.UUID == UserUUID)
                            {
                                if (tr.Processed == true)
                                {
                                    var user = await UserMethods.GetCurrentUserAsync();
                                    lblName.Text = (user.Name + " " + user.Surname).ToUpper();
                                    // InitCovidStatusIndicators overwrites this text straight away
                                    // with "LAST TESTED" and the short local date.
                                    lblLastTested.Text = tr.TestedDate.ToLocalTime().ToString();

                                    InitCovidStatusIndicators(tr);
                                    return;
                                }
                            }
                        }
                    }
                    else
                    {
                        string SubProfileUUID = SelectedSubProfile.UUID;
                        bool bProcessedResultExists = false;

                        foreach (TestResult tr in _TestResults)
                        {
                            if (tr.UUID == SubProfileUUID)
                            {
                                if (tr.Processed == true)
                                {
                                    bProcessedResultExists = true;
                                    lblName.Text = (SelectedSubProfile.Name + " " + SelectedSubProfile.Surname).ToUpper();

                                    lblLastTested.Text = tr.TestedDate.ToLocalTime().ToString();

                                    InitCovidStatusIndicators(tr);
                                    return;
                                }
                            }
                        }

                        if (bProcessedResultExists == false)
                        {
                            // The sub-profile's name is still shown, paired with the NOT TESTED
                            // state.
                            lblName.Text = (SelectedSubProfile.Name + " " + SelectedSubProfile.Surname).ToUpper();
                            ShowUnknownTestStatus();
                        }
                    }
                }
                else
                {
                    ShowUnknownTestStatus();

                    if (Constants.Lite == false)
                    {
                        lblLastTested.IsVisible = true;
                        lblStatus.IsVisible = true;
                    }
                }
            }
            catch (Exception ex)
            {
                //Do Nothing
            }
        }


        private async void ShowUnknownTestStatus()
        {
            imgExpired.IsVisible = false;
            // Sets the same image, colour and text as the fallback branch of
            // InitCovidStatusIndicators, and also resets the last-tested label.
            imgStatus.Source = "imgDashUnknown.png";
            lblStatus.TextColor = Color.FromHex("#1D85AC");
            lblStatus.Text = "NOT TESTED";
            lblLastTested.Text = "LAST DATE TESTED - UNKNOWN";
        }



        private async void SetInitialUserAndDocConfigOnStartup()
        {
            var user = await UserMethods.GetCurrentUserAsync();
            Console.WriteLine("SetInitialUserAndDocConfigOnStartup() - Avatar = " + user.Avatar);

            // Doctor features are switched on only for the SA region; AnimateOut and AnimateIn
            // read this flag together with the build flag.
            if (user.Region == "SA")
            {
                Constants.DocEnabled = true;
            }
            else
            {
                Constants.DocEnabled = false;
            }

            lblName.Text = user.Name.ToUpper() + " " + user.Surname.ToUpper();

            // Only the file name of Avatar is kept. For example, "folder/abc.png" becomes
            // "abc.png" in local application data, which is the same path
            // UpdateUserAndProfileImageFromBackend downloads to.
            var filen = System.IO.Path.GetFileName(user.Avatar);
            string path_to_image_local = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), filen);

            // If the image has not been downloaded yet, the avatar set in XAML stays in place.
            if (File.Exists(path_to_image_local) == true)
            {
                circleImageAvatar.Source = path_to_image_local;
            }
            
        }

        private async void SetupForPhoneModel()
        {
            //-------------------------------------
            // Required to support iphone X !!!!
            //-------------------------------------
            var model = Xamarin.Essentials.DeviceInfo.Model;

            if (Xamarin.Essentials.DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.iOS)
            {
                // The safe-area insets are read and then all four values are overwritten, so the
                // iOS padding is always 0 left and right and 15 top and bottom.
                var padding = this.On<Xamarin.Forms.PlatformConfiguration.iOS>().SafeAreaInsets(); // Xamarin.Forms.Padding representing safe area insets
                padding.Left = 0;
                padding.Right = 0;
                padding.Top = 15;
                padding.Bottom = 15;
                this.Padding = padding;
            }

            var mainDisplayInfo = Xamarin.Essentials.DeviceDisplay.MainDisplayInfo;
            var height = mainDisplayInfo.Height;

            Logger.DebugMsg(model);
            Logger.DebugMsg("Device Height:" + height.ToString());

            // MainDisplayInfo.Height is in pixels. For example, a 1334-pixel-high screen hides the
            // sub-profile heading, while a 2436-pixel screen keeps it.
            if (height < 1500)
            {
                lblSubProfilesHeading.IsVisible = false;
            }

        }


        private async void SetupForNonLite()
        {
            // Sets the shared Constants.Region, which UpdateUserAndProfileImageFromBackend also
            // refreshes later.
            Constants.Region = (await UserMethods.GetCurrentUserAsync()).Region;

            Console.WriteLine("Region:" + Constants.Region);

            // UK shows tests-to-go, bookings, certificates, QR and testing. SA shows certificates,
            // QR, info and the self-testing image. Any other region changes no button visibility
            // here.
            if (Constants.Region == "UK")
            {
                DashButtonTestsToGo.IsVisible = true;
                DashButtonBookings.IsVisible = true;
                DashButtonCertificates.IsVisible = true;
                DashButtonQR.IsVisible = true;
                ButtonTesting.IsVisible = true;
            }
            else if (Constants.Region == "SA")
            {
                DashButtonCertificates.IsVisible = true;
                DashButtonQR.IsVisible = true;
                DashButtonInfo.IsVisible = true;

                imgSelfTestingAvail.IsVisible = true;
            }
        }

        private async void SetupForLite()
        {
            lblName.TranslationX = -10;

            ButtonTesting.IsVisible = true;
            GridLiteNoCertificateWarning.IsVisible = false;

            //------------------------------------
            //UI Elements to Hide for Lite Version
            //------------------------------------
            ImageHand.Source = "ImgPhoneHandLite.png";
            // The Lite build hides every part of the result banner except the name and the pulse
            // image.
            lblStatus.IsVisible = false;
            lblLastTested.IsVisible = false;
            DashButtonQR.IsVisible = false;
            imgPulse.IsVisible = true;
            imgExpired.IsVisible = false;
            imgStatus.IsVisible = false;
            lblSelfTestingHeader.Text = "SELF TESTING";
            lblSelfTestingDesc.Text = "Complete and submit your self-tests here. Your results will be processed via Test Manager and emailed to you within minutes. "; 

            //------------------------------------
            //UI Elements to Show for Lite Version
            //------------------------------------

            DashButtonTestsToGo.IsVisible = true;
            DashButtonBookings.IsVisible = true;
            DashButtonCertificates.IsVisible = true;
            DashButtonQR.IsVisible = false;
            ButtonTesting.IsVisible = true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Marks the dashboard as not visible to code that reads this flag.
            _DashboardIsShowing = false;
            imgMenu.IsVisible = false;
            // Resets the panel and buttons after a delay, so AnimateIn can play again when the
            // page comes back.
            AnimateOut(true);
            BusyTR(false);
        }

        private async void StartTimer()
        {
            //Start 1 sec timer, refreshing the app notification every 10 seconds
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                // The counter is read and changed on the main thread. Starting from 0, ten ticks
                // raise it to 10, and the eleventh tick calls SetAppNotification and resets it, so
                // refreshes come about every eleven seconds.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (_AppNotificationTimer >= 10) // 10 seconds
                    {
                        SetAppNotification();
                        _AppNotificationTimer = 0;
                    }
                    else
                    {
                        _AppNotificationTimer++;
                    }
                });

                // Always returns true, so this timer never stops on its own.
                return true;
            });

        }

        private async void InitCovidStatusIndicators(TestResult testResult)
        {

            // Uses the short date in local time, so a test taken late in the evening UTC may show
            // the next day's date in a zone ahead of UTC.
            lblLastTested.Text = "LAST TESTED " + testResult.TestedDate.LocalDateTime.ToShortDateString();

            // The comparison is exact and case-sensitive; any Result other than "Negative" or
            // "Positive" falls through to the NOT TESTED display.
            if (testResult.Result == "Negative")
            {
                imgExpired.IsVisible = false;
                imgStatus.Source = "imgDashNegative.png";
                lblStatus.TextColor = Color.FromHex("#58A700"); //green
                lblStatus.Text = "NEGATIVE";


                //-------------------------------------------
                //Check if the result has expired....
                //-------------------------------------------
                if (testResult.ExpiryDate != null)
                {
                    if (testResult.ExpiryDate != null)
                    {
                        try
                        {
                            // A negative result counts as expired once its ExpiryDate is earlier
                            // than the current instant; the expired badge appears only in the full
                            // build.
                            if (testResult.ExpiryDate < DateTimeOffset.UtcNow)
                            {
                                if (Constants.Lite == false)
                                {
                                    imgExpired.IsVisible = true;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Exception(ex, "Test Expiry Notification Configuration");
                        }

                    }
                }
            }
            else if (testResult.Result == "Positive")
            {
                imgExpired.IsVisible = false;
                imgStatus.Source = "imgDashPositive.png";
                lblStatus.TextColor = Color.FromHex("#F2453E"); //red
                lblStatus.Text = "POSITIVE";
            }
            else
            {
                imgExpired.IsVisible = false;
                imgStatus.Source = "imgDashUnknown.png";
                lblStatus.TextColor = Color.FromHex("#1D85AC");
                lblStatus.Text = "NOT TESTED";
            }
        }

        public async Task<bool> UpdateUserAndProfileImageFromBackend()
        {
            try
            {
                // Refreshes the stored user from the backend by UUID; a false result is treated as
                // a signal to log out.
                var response = await UserMethods.UpdateUserFromBackend(await UserMethods.GetUserUUIDAsync());
                if (response != true)
                {
                    Logger.DebugMsg("UserMethods.GetUserUUIDAsync Returned False - LOGGING OUT");
                    // Waits 100 ms before sending the Logout message, then sets
                    // NotificationCountdown to -1.
                    await Task.Delay(100);
                    MessagingCenter.Send<DashboardPageV3>(this, "Logout");
                    StaticData.NotificationCountdown = -1;

                    return false;
                }

                var UserModel = await UserMethods.GetCurrentUserAsync();
                Constants.Region = UserModel.Region;
                userModelUpdated = true;

                // Any avatar path containing "default", in any letter case, uses the bundled image
                // and skips the download.
                if (UserModel.Avatar.ToLower().Contains("default"))
                {
                    circleImageAvatar.Source = "defaultavatar.png";
                }
                else
                {
                    var storage = new AzureProfileStorage();
                    var filen = System.IO.Path.GetFileName(UserModel.Avatar); 
                    string fileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), filen);

                    // The download happens only when no file with that name exists, so a new
                    // avatar with the same file name shows the old local copy.
                    if (File.Exists(fileName) == false)
                    {
                        //Download Image File
                        await storage.DownloadProfileImageToFile(UserModel.Avatar, await UserMethods.GetUserUUIDAsync());
                    }

                    circleImageAvatar.Source = fileName;
                }

                // Subscribers are told only after the avatar source has been set.
                MessagingCenter.Send<DashboardPageV3>(this, "UserProfileImageChanged");

                return true;
            }
            catch (Exception ex)
            {
                // On any exception the countdown is also set to -1 and false is returned, but no
                // Logout message is sent.
                StaticData.NotificationCountdown = -1;
                Logger.Exception(ex, "UpdateUserAndProfileImageFromBackend()");
                return false;
            }
        }

        private async void UpdateCovidBanner()
        {
        }


        private async void InitGR()
        {
            // Tapping the avatar grid opens the edit-profile page.
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) =>
            {
                OpenEditProfilePage();
            };
            gridAvatarUpdated.GestureRecognizers.Add(tap);
        }

        private async void CollectTestAndDisplayNotification(String urid)
        {
            // An empty URID, or a result that cannot be fetched, ends the method with no popup and
            // no banner change.
            if (urid == "")
                return;

            TestResult testResult = await ApiService.FetchTestResultViaTestResultURID(urid);

            if (testResult == null)
                return;

            // The result is kept in shared static data before the popup is built.
            StaticData._LastTestResult = testResult;

            var page = new TestNotificationPopup(testResult);
            Navigation.PushPopupAsync(page);

            //--------------------------------
            //Update Top Banner Test Results
            //--------------------------------

            InitCovidStatusIndicators(testResult);

            // The fetch below is not awaited, so this catch sees only exceptions thrown before its
            // first await; the fetch logs its own failures.
            try
            {
                //Fetch New Data from Server.. !!
                FetchAndStoreTestResults(true);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        private async Task<bool> FetchAndStoreTestResults(bool forceUpdate)
        {

            // With false, it returns without contacting the backend and leaves _TestResults
            // unchanged.
            if (forceUpdate == false)
                return false; 

            string UUID = await UserMethods.GetUserUUIDAsync();

            try
            {
                var testResults = await ApiService.GetTestsForUserFromDatabaseViaUUID(UUID);

                foreach (TestResult tr in testResults)
                {
                    // ResultUpdatedDate is converted to local time; TestedDate is left as it was.
                    tr.ResultUpdatedDate = tr.ResultUpdatedDate.ToLocalTime();
                }

                // DateTimeOffset values are compared by their UTC instant, so the offsets do not
                // change the order.
                var _TestResults_Ordered = testResults.OrderByDescending(x => x.TestedDate); //In terms of DateTimeOffSet... Local is fine -- worst case they see yesterdays datetime
                // This is reached only after the API call has succeeded; if that call throws, the
                // previous list stays in place.
                _TestResults = new List<TestResult>();

                foreach (TestResult tr in _TestResults_Ordered)
                {
                    _TestResults.Add(tr);
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex, "FetchAndStoreTestResults()");
                return false;
            }


        }

        private async void FetchAcuityAppointmentAndUpdateInSecureStorage()
        {
            var acuityService = new AcuityService();
            // The appointment is looked up by the ID held in StaticData.AcuityAppointmentID.
            var acuityResponseObj = await acuityService.GetAcuityAppointmentViaRavenIDAsync(StaticData.AcuityAppointmentID, true);
            // This runs only after the awaited lookup above has completed.
            PopulateNextAcuityAppointmentAsync();

        }
    }
}
