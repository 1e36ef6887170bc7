/*
 * Handles the dashboard's actions: it subscribes to MessagingCenter messages from the side menu,
 * the profile editors, the avatar popup and App, and it reacts to dashboard buttons, mostly by
 * closing the flyout and pushing a browser, self-test, results or editor page. OnAppearing resets
 * layout and panel visibility, then calls UpdateDataTestsAndProfilesIfRequired, which runs
 * DoOnAppearingWork. DoOnAppearingWork reloads the user, sub-profiles and test results from the
 * backend only while the shared userModelUpdated flag is false. Several message handlers clear
 * that flag so the next refresh reloads. Notifications are polled by CheckNotifications, driven by
 * a 5-second countdown timer and a 60-second timer that share StaticData.NotificationCountdown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using bridaNia.Api.Models;
using bridaNia.Helpers;
using bridaNia.Services;
using bridaNia.Views;
using Newtonsoft.Json;
using Plugin.Media;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;
using DeviceType = Xamarin.Essentials.DeviceType;
using Xamarin.Forms.PlatformConfiguration;

namespace bridaNia
{

    public partial class DashboardPageV3 : ContentPage
    {
        /// <summary>
        /// Registers every handler with this page as subscriber. Each handler is keyed by sender
        /// type and message name, so only a message sent from that exact type with that exact
        /// string reaches it.
        /// </summary>
        private async void SubscribeMC()
        {
            // Clearing the flag before refreshing makes DoOnAppearingWork reload the user and
            // profile image from the backend right away, instead of keeping the cached model.
            MessagingCenter.Subscribe<Views.Patient.Popups.SetProfileImagePopup>(this, "AvatarUpdated", (sender) =>
            {
                userModelUpdated = false;
                UpdateDataTestsAndProfilesIfRequired();
            });

            // Only marks the model stale. The reload waits for the next OnAppearing or refresh.
            MessagingCenter.Subscribe<Views.Patient.Popups.SetProfileImagePopup>(this, "SubUserProfileImageUpdated", (sender) =>
            {
                userModelUpdated = false;
            });

            // Rebuilds the header name from the locally stored user, upper-cased with a space
            // between, so "Ann" and "Lee" show as "ANN LEE". The flag is cleared so the next
            // refresh pulls the backend copy.
            MessagingCenter.Subscribe<EditProfilePage>(this, "UserProfileUpdated", (sender) =>
            {
                var user = UserMethods.GetCurrentUser();
                lblName.Text = user.Name.ToUpper() + " " + user.Surname.ToUpper();
                userModelUpdated = false;
            });

            // The Android editor sends the same message name but is a different sender type, so it
            // needs its own subscription with the same body.
            MessagingCenter.Subscribe<EditProfilePageAndroid>(this, "UserProfileUpdated", (sender) =>
            {
                var user = UserMethods.GetCurrentUser();
                lblName.Text = user.Name.ToUpper() + " " + user.Surname.ToUpper();
                userModelUpdated = false;
            });

            MessagingCenter.Subscribe<App>(this, "AcuityAppointmentUpdate", (sender) =>
            {
                // MessagingCenter runs callbacks on the sender's thread, so the Acuity fetch is
                // posted to the main thread before it can touch the UI.
                Device.BeginInvokeOnMainThread(FetchAcuityAppointmentAndUpdateInSecureStorage);
            });

            // Each menu handler casts Parent.Parent to MasterDetailPage to close the flyout. This
            // assumes the page sits in a NavigationPage inside a MasterDetailPage; any other
            // hosting throws on the cast or on a null parent.
            MessagingCenter.Subscribe<MainMenuPage>(this, "EditProfile", (sender) =>
            {
                ((MasterDetailPage)this.Parent.Parent).IsPresented = false;
                // The same platform split as OpenEditProfilePage: iOS gets EditProfilePage, every
                // other platform gets the Android editor.
                if (DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    Navigation.PushAsync(new EditProfilePage());
                }
                else
                {
                    Navigation.PushAsync(new EditProfilePageAndroid());
                }
            });

            MessagingCenter.Subscribe<MainMenuPage>(this, "RecordVideo", (sender) =>
            {
                ((MasterDetailPage)this.Parent.Parent).IsPresented = false;
                Device.BeginInvokeOnMainThread(() =>
                {
                    RecordTestVideo();
                });
            });

            MessagingCenter.Subscribe<MainMenuPage>(this, "SelfTest", (sender) =>
            {
                // The flyout close, busy indicator and hidden menu icon all happen on the main
                // thread before the push. OnAppearing makes imgMenu visible again when the user
                // returns.
                Device.BeginInvokeOnMainThread(() =>
                {
                    ((MasterDetailPage)this.Parent.Parent).IsPresented = false;
                    busyindicatorTopRight.IsBusy = true;
                    
                    imgMenu.IsVisible = false;

                    Navigation.PushAsync(new Views.Patient.SelfTesting.SelfTestController(this));
                });
            });

            MessagingCenter.Subscribe<MainMenuPage>(this, "ViewDocuments", (sender) =>
            {
                ((MasterDetailPage)this.Parent.Parent).IsPresented = false;
                // Documents and results pages get the _TestResults list from the last
                // FetchAndStoreTestResults call. They do not trigger a fresh fetch.
                Navigation.PushAsync(new DocumentsPage(_TestResults));
            });

            MessagingCenter.Subscribe<MainMenuPage>(this, "ViewResults", (sender) =>
            {
                ((MasterDetailPage)this.Parent.Parent).IsPresented = false;
                Navigation.PushAsync(new ResultsPage(_TestResults));
            });

            MessagingCenter.Subscribe<MainMenuPage>(this, "SelfTestTapped", (sender) =>
            {
                ((MasterDetailPage)this.Parent.Parent).IsPresented = false;
                // The returned task is not awaited, so the handler finishes while the push is
                // still pending.
                OpenSelfTestingAsync("Configuring Self-Test");
            });

            // These handlers close the flyout the same way, through Parent.Parent.
            MessagingCenter.Subscribe<MainMenuPage>(this, "OrderKit", (sender) =>
            {
                ((MasterDetailPage)this.Parent.Parent).IsPresented = false;
            });

            MessagingCenter.Subscribe<MainMenuPage>(this, "VerifyKit", (sender) =>
            {
                ((MasterDetailPage)this.Parent.Parent).IsPresented = false;
            });

            MessagingCenter.Subscribe<MainMenuPage>(this, "Devices", (sender) =>
            {
                ((MasterDetailPage)this.Parent.Parent).IsPresented = false;
            });

            MessagingCenter.Subscribe<MainMenuPage>(this, "AddEditPayment", (sender) =>
            {
                ((MasterDetailPage)this.Parent.Parent).IsPresented = false;
                Navigation.PushAsync(new CreditCardPage());
            });

            MessagingCenter.Subscribe<MainMenuPage>(this, "SickNote", (sender) =>
            {
                ((MasterDetailPage)this.Parent.Parent).IsPresented = false;
            });

            MessagingCenter.Subscribe<MainMenuPage>(this, "Bookings", (sender) =>
            {
                ((MasterDetailPage)this.Parent.Parent).IsPresented = false;

                OpenBookingsWebPage();
            });

            MessagingCenter.Subscribe<MainMenuPage>(this, "Information", (sender) =>
            {
                ((MasterDetailPage)this.Parent.Parent).IsPresented = false;

                OpenInformationPage();
            });

            MessagingCenter.Subscribe<MainMenuPage>(this, "Tests2Go", (sender) =>
            {
                ((MasterDetailPage)this.Parent.Parent).IsPresented = false;

                OpenTestsToGoWebPage();
            });

            MessagingCenter.Subscribe<MainMenuPage>(this, "OpenCovidServices", (sender) =>
            {
                ((MasterDetailPage)this.Parent.Parent).IsPresented = false;
                // The busy indicator is turned on before OpenCovidServicesWebPage, which waits 50
                // ms and then fetches its URL.
                busyindicatorTopRight.IsBusy = true;
                OpenCovidServicesWebPage();
            });

            MessagingCenter.Subscribe<MainMenuPage>(this, "OpenScanner", (sender) =>
            {
                ((MasterDetailPage)this.Parent.Parent).IsPresented = false;
                // The title is set through the initializer, so the page carries it from the moment
                // it is pushed.
                Navigation.PushAsync(new GatekeeperPage()
                {
                    Title = "GATEKEEPER SCANNER"
                });
            });
        }

        private async void RecordTestVideo()
        {
        }

        private async void OpenBookingsWebPage()
        {
            // The URL is looked up by its system key first. The page is pushed only after that
            // lookup completes, so a slow lookup delays the navigation.
            Navigation.PushAsync(new BrowserPage("Bookings", await SystemMethods.FetchSystemUrlAsync("acuity_url")));
        }

        private async void OpenInformationPage()
        {
            Navigation.PushAsync(new BrowserPage("Information", await SystemMethods.FetchSystemUrlAsync("info_url")));
        }

        private async void OpenTestsToGoWebPage()
        {
            Navigation.PushAsync(new BrowserPage("Tests2Go", await SystemMethods.FetchSystemUrlAsync("tests2go_url")));
        }

        private async void TakePhoto()
        {
            // The media plugin has to be initialized before its camera-availability flags are
            // read.
            await CrossMedia.Current.Initialize();

            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                return;
            }

            var file = await CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
            {
                Directory = "bridaNiaTestResult",
                Name = "bridaNiaTestResult.png",
                RotateImage = false,
                PhotoSize = Plugin.Media.Abstractions.PhotoSize.Large,
                CompressionQuality = 50,
                CustomPhotoSize = 50,
                MaxWidthHeight = 2000
            });
        }

        private async void OpenCovidServicesWebPage()
        {
            // Pauses 50 ms after the caller has set the busy indicator, then fetches the URL and
            // pushes the page.
            await Task.Delay(50);
            Navigation.PushAsync(new BrowserPage("COVID SERVICES", await SystemMethods.FetchSystemUrlAsync("covid_services_url")));
        }

        private async void ShowPdfAsync(string pdfURL)
        {
            // Shows the PDF as an Rg.Plugins.Popup overlay, not as a navigation page.
            await Navigation.PushPopupAsync(new Views.Patient.Misc.PdfViewerPopup(pdfURL));
        }

        /// <summary>
        /// Opens the flyout, the reverse of the menu handlers that set IsPresented to false.
        /// </summary>
        private void imgMenu_Clicked(object sender, EventArgs e)
        {
            ((MasterDetailPage)this.Parent.Parent).IsPresented = true;
        }

        private void OnStartVideo(object sender, EventArgs e)
        {
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The 60-second notification timer reads this flag before it checks notifications.
            _DashboardIsShowing = true;
            System.Console.WriteLine("----OnAppearing()");

            lblSubProfilesHeading.IsVisible = false;
            // SetTestingConfiguration is async void and not awaited, so the start/resume panels
            // may switch after OnAppearing returns.
            SetTestingConfiguration();
            imgMenu.IsVisible = true;
            SetDisplayHeight();

            AnimateIn();

            
            // Runs on every appearance. The backend reload inside DoOnAppearingWork is still gated
            // by userModelUpdated.
            UpdateDataTestsAndProfilesIfRequired();
        }

        private async void HubTest()
        {
            var result = await ApiService.DeleteHubEvent("he_RnDQhCPnJDXuhPEDcyHyAQCxiV");
        }

        private async void UpdateDataTestsAndProfilesIfRequired()
        {
            // DoOnAppearingWork and InitSubProfiles are started without awaiting, so they run
            // alongside each other and alongside CheckNotifications.
            DoOnAppearingWork();
            InitSubProfiles();
            CheckNotifications();
            // A countdown of 10 or more starts the 5-second timer. Starting at 10, it checks on
            // each tick and decrements to 0 over ten ticks, and stops on the eleventh, so there
            // are 11 checks in about 55 seconds unless a result arrives first.
            if (StaticData.NotificationCountdown >= 10)
            {
                StartNotificationCheckAfterTestTimer();
            }
            // Tells subscribers to reload the profile image after the refresh has been started.
            MessagingCenter.Send(this, "UserProfileImageChanged");
        }

        private async void StartNotificationCheckTimer()
        {
            // Returning true keeps this timer repeating every minute. It checks only when the
            // countdown is 0 or below and the dashboard is flagged as showing, so it stays idle
            // while the 5-second countdown runs.
            Device.StartTimer(TimeSpan.FromMilliseconds(60000), () =>
            {
                if (StaticData.NotificationCountdown <= 0)
                {
                    if (_DashboardIsShowing)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            CheckNotifications();
                        });
                    }
                }
                return true;
            });
        }

        private async void StartNotificationCheckAfterTestTimer()
        {
            Device.StartTimer(TimeSpan.FromMilliseconds(5000), () =>
            {
                // The check is posted to the main thread on every tick, including the final tick
                // that stops the timer.
                Device.BeginInvokeOnMainThread(() =>
                {
                    CheckNotifications();
                });

                // A countdown of -1, set when a result notification arrives, stops this timer on
                // its next tick.
                if (StaticData.NotificationCountdown <= 0)
                {
                    return false;
                }
                StaticData.NotificationCountdown--;
                return true;
            });
        }

        /// <summary>
        /// Fetches the user's notifications by UUID and acts only on those whose Purpose is
        /// "TestResultIn". Each one collects the test named in M1, ends the short countdown and
        /// refreshes the last-test status.
        /// </summary>
        private async void CheckNotifications()
        {
            try
            {
                List<Api.Models.NotificationItem> _Notifications = await ApiService.GetNotifications(await UserMethods.GetUserUUIDAsync());
                foreach (var n in _Notifications)
                {
                    Logger.DebugMsg("Notification:" + n.NIID + " | " + n.Purpose);

                    if (n.Purpose == "TestResultIn")
                    {
                        CollectTestAndDisplayNotification(n.M1);
                        // Setting -1 satisfies both timers' `<= 0` checks. The 5-second timer
                        // stops and the 60-second timer takes over polling.
                        StaticData.NotificationCountdown = -1;
                        ShowLastTestStatusForUser();
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Discards a stored self-test whose progress is one of the three listed stages by removing
        /// the "CurrentSelfTest" preference, so those stages are never offered for resume. No test,
        /// or progress "init", shows the start panel; any other progress shows the resume panel.
        /// For example, "t2g" is removed and the start panel shows.
        /// </summary>
        private async void SetTestingConfiguration()
        {
            var selftest = await SelfTestMethods.FetchSelftestFromPreferencesAsync();
            if (selftest != null)
            {
                bool shouldClearSelf = false;
                if (selftest.TestProgress == "b2b_place_order" || selftest.TestProgress == "b2b_select_order_type" || selftest.TestProgress == "t2g")
                {
                    shouldClearSelf = true;
                }

                if (shouldClearSelf)
                {
                    Preferences.Remove("CurrentSelfTest");
                    selftest = null;
                }
            }
            if (selftest == null)
            {
                slSelfTesting.IsVisible = true;
                slResumeSelfTesting.IsVisible = false;
            }
            else
            {
                if (selftest.TestProgress == "init")
                {
                    slSelfTesting.IsVisible = true;
                    slResumeSelfTesting.IsVisible = false;
                }
                else
                {
                    slSelfTesting.IsVisible = false;
                    slResumeSelfTesting.IsVisible = true;
                }
            }
        }

        /// <summary>
        /// Converts the physical display height to device-independent units by dividing by density.
        /// For example, 2436 px at density 3 gives 812. On iOS the middle grid becomes 812 − 318 =
        /// 494. On Android, 1920 px at density 2.625 gives about 731.4, and 731.4 − 388 = 343.4,
        /// which is clamped to 360, so MainStackLayout is set to 810.
        /// </summary>
        private async void SetDisplayHeight()
        {
            var displayInfo = DeviceDisplay.MainDisplayInfo;

            // MainGrid is shortened by 60% of the header image's current height plus 15 units.
            double TopSpace = imgHeader.Height * 0.6;
            Logger.DebugMsg("TopSpace:" + TopSpace.ToString());

            var ScreenHeight = displayInfo.Height / displayInfo.Density;
            Logger.DebugMsg("ScreenHeight:" + ScreenHeight.ToString());

            MainGrid.HeightRequest = ScreenHeight - (TopSpace + 15);

            double MiddleGridHeight = 0;
            if (Xamarin.Essentials.DeviceInfo.Platform == DevicePlatform.iOS)
            {
                MiddleGridHeight = ScreenHeight - 318;
                if (MiddleGridHeight < 360)
                {
                    MiddleGridHeight = 360;
                }
                MiddleGrid.HeightRequest = MiddleGridHeight;

                // The 100 ms pause means SelfTestingGrid.Height is read after the new MiddleGrid
                // height request has been issued, not in the same pass.
                await Task.Delay(100);
                MainStackLayout.HeightRequest = MiddleGridHeight + 0 + SelfTestingGrid.Height;
                Logger.DebugMsg("Setting MainStackLayout to " + (MiddleGridHeight+0+SelfTestingGrid.Height).ToString());
            }
            else {
                MiddleGridHeight = ScreenHeight - 388;
                if (MiddleGridHeight < 360)
                {
                    MiddleGridHeight = 360;
                }
                MiddleGrid.HeightRequest = MiddleGridHeight;

                // On Android the stack height is set only when the middle grid was clamped to its
                // 360 minimum; otherwise its current height request is left unchanged.
                if (MiddleGridHeight <= 360)
                {
                    MainStackLayout.HeightRequest = 810;
                }
            }
        }

        private async void DoOnAppearingWork()
        {
            BusyTR(true);
            System.Console.WriteLine("----DoOnAppearingWork BUSYTR ON");

            try
            {
                // On non-iOS platforms the full-page indicator is shown only around
                // SetDisplayConstraintsOniOS. It is hidden again before the backend reload starts.
                if (DeviceInfo.Platform != DevicePlatform.iOS)
                {
                    fullpage_busyindicator.IsBusy = true;
                    fullpage_busyindicator.IsVisible = true;
                    fullpage_busyindicator.IsEnabled = true;
                }

                // Clears the appointment guard so ShowSingleOrListOfAppointments can open again
                // after returning to the dashboard.
                _IsShowingAppointment = false;

                SetDisplayConstraintsOniOS();

                if (DeviceInfo.Platform != DevicePlatform.iOS)
                {
                    fullpage_busyindicator.IsBusy = false;
                    fullpage_busyindicator.IsVisible = false;
                    fullpage_busyindicator.IsEnabled = false;
                }

                if (!userModelUpdated)
                {
                    // The flag is set before the awaits, so a second call during the reload skips
                    // it. The order matters: ShowLastTestStatusForUser relies on the test results
                    // fetched just before it, which come after the user and sub-profiles.
                    userModelUpdated = true;
                    await UpdateUserAndProfileImageFromBackend();
                    await InitSubProfiles();
                    await FetchAndStoreTestResults(true);
                    ShowLastTestStatusForUser();
                }
            }
            catch (Exception ePage)
            {
                Console.WriteLine("---------------" + ePage.Message);
            }

            Console.WriteLine("----DoOnAppearingWork BUSYTR OFF");
            // Reached after the catch as well, so the top-right indicator is turned off even when
            // the reload throws.
            BusyTR(false);

            await Task.Delay(10);
            try
            {
                // The version check runs only after the indicator is off, so a pending update
                // prompt does not keep the page marked busy.
                await CheckAppStoreVersion();
            }
            catch (Exception e) { }
        }

        private async void DisplayLatestTest()
        {
        }

        private async void SetDisplayConstraintsOniOS()
        {
            // Applies only on the iOS simulator. A main page 812 units or taller gets 15 units of
            // padding at top and bottom; shorter pages get 5 at the top and none at the bottom,
            // with left and right always 0.
            if (DeviceInfo.DeviceType == DeviceType.Virtual && DeviceInfo.Platform == DevicePlatform.iOS)
            {
                if (Application.Current.MainPage.Height >= 812)
                {
                    // Thickness is a struct, so editing this copy changes nothing until it is
                    // assigned to Padding.
                    var thickness = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(this.On<iOS>());
                    thickness.Left = 0;
                    thickness.Right = 0;
                    thickness.Top = 15;
                    thickness.Bottom = 15;
                    this.Padding = thickness;
                }
                else
                {
                    var thickness = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(this.On<iOS>());
                    thickness.Left = 0;
                    thickness.Right = 0;
                    thickness.Top = 5;
                    thickness.Bottom = 0;
                    this.Padding = thickness;
                }
            }
        }

        private async Task CheckAppStoreVersion()
        {
            // The check runs only when the API URL contains "prod", compared case-insensitively.
            if (!Constants.ApiUrl.ToLower().Contains("prod"))
            {
                return;
            }

            bool IsMostCurrentVersion = false;
            bool isIOS = true;
            if (DeviceInfo.Platform != DevicePlatform.iOS)
            {
                isIOS = false;
            }

            if (isIOS)
            {
                // On iOS the LatestVersion plugin compares the installed version with the store
                // listing.
                IsMostCurrentVersion = await Plugin.LatestVersion.CrossLatestVersion.Current.IsUsingLatestVersion();
            }
            else
            {
                if (Constants.Lite)
                {
                    IsMostCurrentVersion = true;
                }
                else
                {
                    IsMostCurrentVersion = true;
                }
            }

            // A "Yes" answer opens the store on iOS and in the Lite build. Otherwise it opens a
            // fixed download page in the browser.
            if (IsMostCurrentVersion == false)
            {
                bool answer = await this.DisplayAlert("New Version", "There is a new version of this app available. Would you like to update now?", "Yes", "No");
                if (answer)
                {
                    if (isIOS)
                    {
                        await Plugin.LatestVersion.CrossLatestVersion.Current.OpenAppInStore();
                    }
                    else
                    {
                        if (Constants.Lite)
                        {
                            await Plugin.LatestVersion.CrossLatestVersion.Current.OpenAppInStore();
                        }
                        else
                        {
                            OpenBrowser(new System.Uri("http://android.download.example"));
                        }
                    }
                }
            }
        }

        public async void OpenBrowser(System.Uri uri)
        {
            // SystemPreferred uses the platform's in-app browser where one is available.
            await Xamarin.Essentials.Browser.OpenAsync(uri, Xamarin.Essentials.BrowserLaunchMode.SystemPreferred);
        }

        private async void SetAppNotification()
        {
            // An empty default means nothing is stored. A stored notification is used only when
            // its UUID matches the current user; otherwise the profile-check reminder stamped with
            // the login time replaces it.
            if (Preferences.Get("AppNotification", "") != "")
            {
                var notification = JsonConvert.DeserializeObject<Api.Models.AppNotification>(Preferences.Get("AppNotification", ""));
                if (notification.UUID == UserMethods.GetUserUUID())
                {
                    _AppNotification = notification;
                }
                else
                {
                    _AppNotification = new Api.Models.AppNotification
                    {
                        Body = "Please ensure that your email address and date of birth in your profile are correct",
                        DT = _DateTimeLoggedIn
                    };
                }
            }
            else
            {
                _AppNotification = new Api.Models.AppNotification
                {
                    Body = "Please ensure that your email address and date of birth in your profile are correct",
                    DT = _DateTimeLoggedIn
                };
            }
        }

        private async void PopulateNextAcuityAppointmentAsync()
        {
            // The fetched appointment is kept in _NextAppointment, which
            // ShowSingleOrListOfAppointments reads when there is exactly one appointment.
            _NextAppointment = await FetchNextAcuityAppointmentAsync();
            if (_NextAppointment != null)
            {
                var result = _NextAppointment.Datetime.Day.ToString().Substring(_NextAppointment.Datetime.Day.ToString().Length - 1, 1);
            }
        }

        private async Task<Api.Models.AcuityAppointment> FetchNextAcuityAppointmentAsync()
        {
            // A new AcuityService is created for each call, so no service state is shared between
            // fetches.
            AcuityService _AcuityService = new AcuityService();
            return await _AcuityService.GetNextAcuityAppointmentForUUIDAsync(await UserMethods.GetUserUUIDAsync());
        }

        private async void ClearQR(string _URID)
        {
            // Failures clearing the QR are logged through Logger.Exception and not rethrown to the
            // async void caller.
            try
            {
                TestService _TestService = new TestService();
                await _TestService.ClearOTQR(_URID);
            }
            catch (Exception e)
            {
                Logger.Exception(e, "ClearQR()");
            }
        }

        private async void ImgBannerOverlay_OnClicked(object sender, EventArgs e)
        {
            busyindicatorTopRight.IsBusy = true;
            // The banner URL is looked up by the "main_banner_url" key before the browser page is
            // pushed.
            Navigation.PushAsync(new BrowserPage("Northwind Trip Cover", await SystemMethods.FetchSystemUrlAsync("main_banner_url")));
        }

        private async void ShowSingleOrListOfAppointments()
        {
            try
            {
                // The guard stops repeated taps from opening several pages. It is reset here on
                // zero results or on an exception, and by DoOnAppearingWork on the next
                // appearance.
                if (_IsShowingAppointment)
                {
                    return;
                }
                _IsShowingAppointment = true;
                busyindicatorTopRight.IsBusy = true;
                AcuityService _AcuityService = new AcuityService();
                List<AcuityAppointment> _AllAppointments = await _AcuityService.GetAllAcuityAppointmentsForUUIDAsync(UserMethods.GetUserUUID());
                if (_AllAppointments.Count == 0)
                {
                    _IsShowingAppointment = false;
                }
                else if (_AllAppointments.Count == 1)
                {
                    // With one appointment, the confirmation page comes from _NextAppointment, not
                    // from the list just fetched. Two or more appointments open the list page
                    // instead.
                    Navigation.PushAsync(new BrowserPage("VIEW | EDIT", _NextAppointment.ConfirmationPage.ToString()));
                }
                else
                {
                    Navigation.PushAsync(new AppointmentsPage(_AllAppointments));
                }
            }
            catch (Exception e)
            {
                _IsShowingAppointment = false;
            }

            // Runs on every path after the early return, including after an exception.
            busyindicatorTopRight.IsBusy = false;
        }

        private async Task<bool> OpenSelfTestingAsync(string title)
        {
            // The self-test controller receives this page. The push inside is not awaited, so true
            // is returned as soon as the push has started.
            await OpenSelfTestingAsyncDoWork();
            return true;
        }

        private async Task<bool> OpenSelfTestingAsyncDoWork()
        {
            Navigation.PushAsync(new Views.Patient.SelfTesting.SelfTestController(this));
            return true;
        }

        private async Task<bool> OpenVideoConsultationAsync(string title)
        {
            await OpenVideoConsultationDoWork();
            return true;
        }

        private async Task<bool> OpenVideoConsultationDoWork()
        {
            // Video consultations are pushed modally, unlike self-testing, which uses the
            // navigation stack.
            Navigation.PushModalAsync(new Views.Patient.VideoConsultations.VideoConsultationController(this));
            return true;
        }

        private async void DashButtonQR_OnClicked(object sender, EventArgs e)
        {
            try
            {
                BusyTR(true);
                // Results are refreshed before the QR popup. The popup shows only the first
                // result, and nothing opens when the list is empty.
                await FetchAndStoreTestResults(true);

                if (_TestResults.Count > 0)
                {
                    await Navigation.PushPopupAsync(new Views.Patient.Popups.QRDisplayPopup(_TestResults.First()));
                }
            }
            catch (Exception)
            {
            }
            BusyTR(false);
        }

        private void DashButtonBookings_OnClicked(object sender, EventArgs e)
        {
            BusyTR(true);
            Navigation.PushAsync(new AccuitySchedulingPage());
        }

        private async void DashButtonCertificates_OnClicked(object sender, EventArgs e)
        {
            BusyTR(true);
            await Task.Delay(20);
            UserDialogs.Instance.ShowLoading("Collecting latest certificate for the selected profile");
            await Task.Delay(100);
            await FetchAndStoreTestResults(true);

            // During the pre-API-update period, the first result's certificate is shown whatever
            // profile is selected.
            if (Constants.InPreAPIUpdatePeriod && _TestResults.Count > 0)
            {
                await Task.Delay(1000);
                ShowPdfAsync(_TestResults.First().CertificateUrl);
                await Task.Delay(1000);
                BusyTR(false);
                UserDialogs.Instance.HideLoading();
            }
            else
            {
                if (_TestResults.Count > 0)
                {
                    // The certificate owner is the selected sub-profile if there is one, otherwise
                    // the signed-in user. For example, with results for users B, A, A and A
                    // selected, only the second result's PDF opens; foundTest blocks the third.
                    String uuid = await UserMethods.GetUserUUIDAsync();
                    if (SelectedSubProfile != null)
                    {
                        uuid = SelectedSubProfile.UUID;
                    }
                    bool foundTest = false;

                    foreach (var t in _TestResults)
                    {
                        if (t.UUID == uuid && foundTest == false)
                        {
                            foundTest = true;
                            ShowPdfAsync(t.CertificateUrl);
                            await Task.Delay(1000);
                            UserDialogs.Instance.HideLoading();
                        }
                    }

                    // If no result matches the owner, a notice shows for 2 seconds.
                    if (!foundTest)
                    {
                        UserDialogs.Instance.ShowLoading("No certificate available for this profile");
                        await Task.Delay(2000);
                        UserDialogs.Instance.HideLoading();
                    }
                }
                else {
                    // When there are no results at all, a different notice shows for 1.5 seconds.
                    UserDialogs.Instance.ShowLoading("No certificates currently available");
                    await Task.Delay(1500);
                    UserDialogs.Instance.HideLoading();
                }
                BusyTR(false);
            }
        }

        private async void OpenEditProfilePage()
        {
            // iOS gets EditProfilePage and every other platform gets EditProfilePageAndroid. Each
            // sends "UserProfileUpdated", which refreshes the header name here.
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                Navigation.PushAsync(new EditProfilePage());
            }
            else
            {
                Navigation.PushAsync(new EditProfilePageAndroid());
            }
        }

        private void ButtonEditProfile_OnClicked(object sender, EventArgs e)
        {
            OpenEditProfilePage();
        }

        private async void ButtonTesting_OnClicked(object sender, EventArgs e)
        {
            BusyTR(true);
            await Task.Delay(200);
            // Plays a press effect on the tapped button, scaling to 95% and back over 20 ms each
            // way, then opens self-testing.
            var btn = (Button)sender;
            await btn.ScaleTo(.95, 20, Easing.CubicOut);
            await Task.Delay(20);

            await btn.ScaleTo(1, 20, Easing.CubicOut);
            await Task.Delay(100);

            await OpenSelfTestingAsync("Configuring Self-Test");
            return; 
        }
    }
}
