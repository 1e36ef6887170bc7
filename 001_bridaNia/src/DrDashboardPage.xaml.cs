/*
 * Drives the doctor's dashboard. It lists the doctor's completed consultations with a paid or
 * unpaid filter, polls the backend for incoming call requests, and carries a call from answering
 * through fee capture and document upload. The constructor starts two repeating Device timers: a
 * 2-second incoming-request poll and a 5-second push-token retry. A third timer, a 1-second bounce
 * of the call panel, starts when a request appears. From that moment
 * _busyWithConsultationInProgress pauses the poll until CompleteConsultationCallDialog clears it.
 * That dialog also sets _ucid, which the fee submission and both document uploads use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Pages;
using Refit;
using Xamarin.Essentials;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;
using bridaNia.Api.Models;
using bridaNia.Helpers;
using bridaNia.Services;

namespace bridaNia
{
    public partial class DrDashboardPage : ContentPage
    {
        /// <summary>
        /// Set only after a successful backend refresh; until then every OnAppearing repeats the
        /// refresh.
        /// </summary>
        private bool userModelUpdated;

        /// <summary>
        /// Filled by PopulateScriptsForListView with the scripts whose DtUtc day-of-month equals
        /// the local current day-of-month.
        /// </summary>
        private List<Script>? _scriptsToday = new List<Script>();
        private List<Script>? _scripts = new List<Script>();

        /// <summary>
        /// Empty until CompleteConsultationCallDialog assigns it.
        /// </summary>
        private string _ucid = "";
        public double lblHeaderY = 136;

        /// <summary>
        /// Read on every tick of the bounce timer; clearing it makes that timer return false and
        /// stop on its next tick.
        /// </summary>
        private bool _allowCallControlAnimation = true;

        /// <summary>
        /// Rebuilt from scratch on each UpdateConsultations call and bound as the list's
        /// ItemsSource.
        /// </summary>
        private List<Consultation> filteredConsultations = new List<Consultation>();

        // Current Consult Properties
        private bool _hasUpdatedPushToken = false;
        /// <summary>
        /// True while one poll is awaiting the backend, so the 2-second timer does not start a
        /// second, overlapping poll.
        /// </summary>
        private bool _busyWithIncomingRequestCheck = false;
        /// <summary>
        /// Set when a request for this doctor is found and cleared only by
        /// CompleteConsultationCallDialog; while true the poll timer keeps ticking but does
        /// nothing.
        /// </summary>
        private bool _busyWithConsultationInProgress = false;
        /// <summary>
        /// The consultation being handled: set by the poll, replaced with the server's copy when
        /// the call is answered, and reloaded when completion starts.
        /// </summary>
        private Consultation consultation;

        public DrDashboardPage()
        {
            // InitializeComponent must run first so the named XAML controls used by every call
            // below exist.
            InitializeComponent();
            lvConsultations.ItemTemplate = new DataTemplate(new ConsultationCellTemplate().LoadDataTemplate);

            NavigationPage.SetHasNavigationBar(this, false);

            SetupForPhoneModel();
            SubscribeMC();
            // InitPage and SetInitialUserOnStartup are async void and not awaited, so the
            // constructor returns before the user is loaded; both fill the name and code labels.
            InitPage();

            SetInitialUserOnStartup();

            // Init Timer to cater for initial PushToken being null due to Firebase not being finished
            Init_PushTokenUpdate_Timer();

            Constants.DocEnabled = false;
            // Starts the 2-second poll; its first tick fires only after the first 2 seconds have
            // passed.
            Init_CheckForIncomingRequests_Timer();

            // Loads the unfiltered list without the loading dialog, since showDialog defaults to
            // false.
            this.UpdateConsultations("all");
        }

        /// <summary>
        /// Reloads the doctor's completed consultations, labels each with a payment text and keeps
        /// those that match the filter. The filter must be "all", "paid" or "unpaid" in lower case;
        /// any other value leaves the list empty. The filter button shows the upper-case form,
        /// which lvConsultations_Refreshing lowers again to reuse it.
        /// </summary>
        private async void UpdateConsultations(string consultationFilter, bool showDialog = false)
        {
            if (showDialog)
            {
                UserDialogs.Instance.ShowLoading("Updating", MaskType.Black);
            }

            btnFilter.Text = consultationFilter.ToUpper();

            // Unbinding first clears the rows while the fetch is in flight.
            lvConsultations.ItemsSource = null;

            filteredConsultations = new List<Consultation>();
            
            var consultations = await ApiService.FetchCompletedConsultationsForDoctor((await UserMethods.GetCurrentUserAsync()).UUID);

            foreach (var consultation in consultations)
            {
                // Redeemed maps to PAID and NoCharge maps to NO CHARGE; every other status maps to
                // UNPAID.
                if (consultation.PaymentStatus != PaymentStatus.Redeemed && consultation.PaymentStatus != PaymentStatus.NoCharge)
                {
                    consultation.PaymentStatusText = "UNPAID";
                } else if (consultation.PaymentStatus == PaymentStatus.Redeemed)
                {
                    consultation.PaymentStatusText = "PAID";

                } else if (consultation.PaymentStatus == PaymentStatus.NoCharge)
                {
                    consultation.PaymentStatusText = "NO CHARGE";
                }


                if (consultationFilter == "all")
                {
                    filteredConsultations.Add(consultation);
                }

                // "paid" counts NoCharge as paid, so a NoCharge consult appears under "all" and
                // "paid" but never under "unpaid".
                if (consultationFilter == "paid")
                {
                    if (consultation.PaymentStatus == PaymentStatus.Redeemed || consultation.PaymentStatus == PaymentStatus.NoCharge)
                    {
                        filteredConsultations.Add(consultation);
                    }
                }

                if (consultationFilter == "unpaid")
                {
                    if (consultation.PaymentStatus != PaymentStatus.Redeemed && consultation.PaymentStatus != PaymentStatus.NoCharge)
                    {
                        filteredConsultations.Add(consultation);
                    }
                }

            }

            lvConsultations.ItemsSource = filteredConsultations;
            
            if (showDialog)
            {
                UserDialogs.Instance.HideLoading();
            }
        }

        #region CheckForIncomingRequestsAndMisc

        /// <summary>
        /// Runs the incoming-request poll every 2 seconds for the page's lifetime. Both branches
        /// return true, so the timer never stops; it only skips ticks while a poll or a
        /// consultation is active.
        /// </summary>
        private async void Init_CheckForIncomingRequests_Timer()
        {
            Device.StartTimer(TimeSpan.FromMilliseconds(2000), () => {

                if (!_busyWithIncomingRequestCheck && !_busyWithConsultationInProgress)
                {
                    // Not awaited: the tick returns at once, and CheckForIncomingAsync sets its
                    // own busy flag to keep later ticks out.
                    CheckForIncomingAsync();
                    return true; // runs again, or false to stop
                } else
                {
                    return true; // runs again, or false to stop
                }
            });
        }

        /// <summary>
        /// Asks the backend for a request for the current doctor. If the returned consultation
        /// names this doctor, it shows the call panel with the patient's details and starts its
        /// bounce. It returns true in every case, so the result carries no information.
        /// </summary>
        private async Task<bool> CheckForIncomingAsync()
        {
            _busyWithIncomingRequestCheck = true;

            User doc = await UserMethods.GetCurrentUserAsync();

            var possibleIncoming = await ApiService.CheckForIncomingCallRequests(doc.UUID);

            // The UUID check ignores a result addressed to another doctor, which leaves the panel
            // hidden and polling active.
            if (possibleIncoming != null && possibleIncoming.Doctor != null && possibleIncoming.Doctor.UUID == doc.UUID)
            {
                // Have an incoming request or consultation in progress
                consultation = possibleIncoming;

                // Set before the 1-second delay and the animation, so ticks that arrive meanwhile
                // do not open the panel again.
                _busyWithConsultationInProgress = true;

                UserDialogs.Instance.ShowLoading("Incoming call...");
                await Task.Delay(1000);
                UserDialogs.Instance.HideLoading();

                gridCallControl.BindingContext = possibleIncoming.Patient;

                // Starting at scale 0 lets the ScaleTo below grow the panel in over 500 ms.
                gridCallControl.Scale = 0;
                gridCallControl.IsVisible = true;


                lblGender.Text = possibleIncoming.Patient.Gender;
                // Formats the date of birth as year-month-day with zero padding, for example
                // 1985-03-07.
                lblDOB.Text = String.Format("{0:yyyy-MM-dd}", possibleIncoming.Patient.DateOfBirth);
                lblReasonForConsultation.Text = possibleIncoming.StatedReason;

                await gridCallControl.ScaleTo(1, 500, Easing.CubicOut);

                StartCallControlBounceAnimationTimer();
            }

            _busyWithIncomingRequestCheck = false;
            return true;
        }

        /// <summary>
        /// Re-enables the flag before starting the timer; otherwise a panel shown after an earlier
        /// answered call would stop bouncing on its first tick.
        /// </summary>
        private async void StartCallControlBounceAnimationTimer()
        {
            _allowCallControlAnimation = true;
            Init_CallControlAnimation_Timer();
        }

        private async void Init_CallControlAnimation_Timer()
        {
            // Ticks once a second while _allowCallControlAnimation is true. Returning false ends
            // this timer for good, so each new call starts a new timer.
            Device.StartTimer(TimeSpan.FromMilliseconds(1000), () => {

                if (_allowCallControlAnimation)
                {
                    BounceCallControlGrid();
                    return true; // runs again, or false to stop
                } else
                {
                    return false; // runs again, or false to stop
                }
            });
        }

        /// <summary>
        /// One pulse: grow to 1.05 over 250 ms, wait 250 ms, then shrink back to 1 over 250 ms. The
        /// pulse takes about 500 ms, which fits inside the 1-second tick.
        /// </summary>
        private async void BounceCallControlGrid()
        {
            gridCallControl.ScaleTo(1.05, 250, Easing.BounceOut);
            await Task.Delay(250);
            gridCallControl.ScaleTo(1, 250, Easing.BounceIn);
        }

        /// <summary>
        /// Retries every 5 seconds until StaticData.pushToken is no longer empty, then triggers one
        /// update and stops by returning false.
        /// </summary>
        private async void Init_PushTokenUpdate_Timer()
        {
            Device.StartTimer(TimeSpan.FromMilliseconds(5000), () => {

                if (!_hasUpdatedPushToken && StaticData.pushToken != "")
                {
                    this.UpdatePushTokenAsync();

                    // Set as soon as the update is started; the timer stops whether or not that
                    // update succeeds.
                    _hasUpdatedPushToken = true;

                    // false to stop this timer
                    return false; // runs again, or false to stop
                    
                } else
                {
                    return true; // runs again, or false to stop
                }
            });
        }

        private async void UpdatePushTokenAsync()
        {
            await UserMethods.UpdateUserPushTokenIfRequired();
        }

        /// <summary>
        /// Fills the header with title, name and surname joined by single spaces, and the user
        /// reference in upper case after "CODE - ".
        /// </summary>
        private async void InitPage()
        {
            User user = await UserMethods.GetCurrentUserAsync();

            lblName.Text = user.Title + " " + user.Name + " " + user.Surname;
            lblInviteCode.Text = "CODE - " + user.UserRef.ToUpper();
        }

        #endregion

        #region CommonMethods

        /// <summary>
        /// Refreshes the stored user from the backend, then the avatar. If the refresh reports
        /// failure, it sends Logout and returns false. If anything throws, it logs the exception
        /// and returns false without logging out. Both failure paths set NotificationCountdown to
        /// -1.
        /// </summary>
        public async Task<bool> UpdateUserAndProfileImageFromBackend()
        {
            try
            {

                // Retrieve updated user details from Backend
                //-------------------------------------------
                if (!await UserMethods.UpdateUserFromBackend(await UserMethods.GetUserUUIDAsync()))
                {
                    Logger.DebugMsg("UserMethods.GetUserUUIDAsync Returned False - LOGGING OUT");

                    await Task.Delay(100);

                    //  Send MessagingCenter Logout SIGNAL to MainPage
                    MessagingCenter.Send(this, "Logout");
                    StaticData.NotificationCountdown = -1;

                    return false;
                }

                // Update UserModel Profile Image
                //--------------------------------
                User user = await UserMethods.GetCurrentUserAsync();

                Constants.Region = user.Region;

                // Set here, only after the refresh succeeded, so later OnAppearing calls skip the
                // refresh.
                userModelUpdated = true;

                // Any avatar path that contains "default" in any letter case uses the bundled
                // image and skips the download.
                if (user.Avatar.ToLower().Contains("default"))
                {
                    circleImageAvatar.Source = "defaultavatar.png";

                }
                else
                {
                    AzureProfileStorage azureDownload = new AzureProfileStorage();

                    // The local copy is keyed by the avatar's file name, so a file already on disk
                    // is reused and only a name not yet cached triggers a download.
                    var filename = Path.GetFileName(user.Avatar);

                    string localFilename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), filename);

                    if (!File.Exists(localFilename))
                    {
                        await azureDownload.DownloadProfileImageToFile(user.Avatar, await UserMethods.GetUserUUIDAsync());
                    }

                    circleImageAvatar.Source = localFilename;
                }
                //---------------------------------

                // Send messaging center message to any listeners of the Avatar change
                MessagingCenter.Send(this, "UserProfileImageChanged");

                return true;
            }
            catch (Exception ex)
            {
                StaticData.NotificationCountdown = -1;

                Logger.Exception(ex, "UpdateUserAndProfileImageFromBackend()");
                return false;
            }
        }

        /// <summary>
        /// Shows an avatar cached by an earlier refresh, so the header has an image before the
        /// backend answers; nothing is downloaded here.
        /// </summary>
        private async void SetInitialUserOnStartup()
        {
            User user = await UserMethods.GetCurrentUserAsync();

            lblName.Text = user.Title + " " + user.Name + " " + user.Surname;
            lblInviteCode.Text = "CODE - " + user.UserRef.ToUpper();

            var filename = Path.GetFileName(user.Avatar);

            string localFilename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), filename);

            if (File.Exists(localFilename))
            {
                circleImageAvatar.Source = localFilename;
            }
        }

        /// <summary>
        /// On iOS, pads the page by 15 at the top and bottom and 0 at the sides; other platforms
        /// keep their default padding.
        /// </summary>
        private async void SetupForPhoneModel()
        {
            String mainModel = DeviceInfo.Model;

            if (Device.RuntimePlatform == Device.iOS)
            {
                var iOSFormsBase = this.On<Xamarin.Forms.PlatformConfiguration.iOS>();
                var safeAreaInsets = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(iOSFormsBase);
                safeAreaInsets.Left = 0;
                safeAreaInsets.Right = 0;
                safeAreaInsets.Top = 15;
                safeAreaInsets.Bottom = 15;
                this.Padding = safeAreaInsets;
            }
        }

        /// <summary>
        /// Fetches every script, builds the today subset, and rebinds the list to the full _scripts
        /// collection. Today is matched by day-of-month only, so a script dated the 7th matches
        /// whenever the local date is the 7th.
        /// </summary>
        async Task<bool> PopulateScriptsForListView()
        {
            _scripts = await RestService.For<IRefitApi>(Constants.ApiUrl).GetAllScripts();

            // Only todays scripts
            var dateTime = System.DateTime.Now;

            _scriptsToday = new List<Script>();

            foreach (Script script in _scripts)
            {
                if (script.DtUtc.Day == dateTime.Day)
                {
                    _scriptsToday.Add(script);
                }
            }


            // Refresh listview
            lvConsultations.ItemsSource = null;
            lvConsultations.ItemsSource = _scripts;

            return true;
        }

        #endregion

        #region MessagingCenter
        
        /// <summary>
        /// Registers handlers for messages from the app and the drawer menu. The SetOnlineStatus,
        /// EditProfile and Appointment handlers cast Parent.Parent to MasterDetailPage to close the
        /// drawer, so the page's grandparent must be a MasterDetailPage or the cast throws.
        /// </summary>
        async void SubscribeMC()
        {
            MessagingCenter.Subscribe<App>(this, "CallNormal", (sender) => {
                // Marshalled to the main thread because the handler updates busyindicator.
                Device.BeginInvokeOnMainThread(() => {
                    InitIncomingCallSetup(false);
                });
            });

            MessagingCenter.Subscribe<App>(this, "CallCompletedD", (sender) => {
                Device.BeginInvokeOnMainThread(() => {
                });
            });

            MessagingCenter.Subscribe<MainMenuPageD>(this, "SetOnlineStatus", (sender) =>
            {
                ((MasterDetailPage)this.Parent.Parent).IsPresented = false;
                // The visible button reflects the current status, so the menu action behaves like
                // tapping it: btnOnline showing means online, and its handler switches to offline.
                if (btnOnline.IsVisible)
                    ButtonOnline_Clicked(sender, EventArgs.Empty);
                else
                    ButtonOffline_Clicked(sender, EventArgs.Empty);
            });

            MessagingCenter.Subscribe<MainMenuPageD>(this, "EditProfile", (sender) =>
            {
                ((MasterDetailPage)this.Parent.Parent).IsPresented = false;
                // iOS and Android each open their own profile page.
                if (DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    Navigation.PushAsync(new EditProfilePage());
                }
                else
                {
                    Navigation.PushAsync(new EditProfilePageAndroid());
                }
            });

            MessagingCenter.Subscribe<MainMenuPageD>(this, "Appointment", async (sender) =>
            {
                ((MasterDetailPage)this.Parent.Parent).IsPresented = false;
                // Waits for the doctor's appointments before pushing, so the page opens already
                // filled.
                Navigation.PushAsync(new Views.AppointmentsPage(await new AcuityService().GetAllAcuityAppointmentsForUUIDAsync(await UserMethods.GetUserUUIDAsync())));
            });
        }

        /// <summary>
        /// Shows the busy indicator for 2 seconds under two titles. PopulatePatientDetail then
        /// hides it and restores the first title for the next call.
        /// </summary>
        async void InitIncomingCallSetup(bool isCovid)
        {
            busyindicator.IsBusy = true;
            busyindicator.Title = "Incoming Call";

            var api = RestService.For<IRefitApi>(Constants.ApiUrl);

            await Task.Delay(2000);

            busyindicator.Title = "Accessing Patient Data";

            PopulatePatientDetail();
        }

        async void PopulatePatientDetail()
        {
            var api = RestService.For<IRefitApi>(Constants.ApiUrl);

            busyindicator.IsBusy = false;

            busyindicator.Title = "Incoming Call";
        }

        #endregion

        /// <summary>
        /// Opens the drawer. The as-cast gives null when the grandparent is not a MasterDetailPage;
        /// the resulting exception is swallowed, so the tap then does nothing.
        /// </summary>
        void imgMenu_Clicked(System.Object sender, System.EventArgs e)
        {
            try
            {
                // Open Drawer
                (this.Parent.Parent as MasterDetailPage).IsPresented = true;
            }
            catch (Exception) { }
        }

        void OnStartVideo(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The status check runs on every appearance, but the backend refresh runs only until one
        /// succeeds. Neither call is awaited, so UserUpdated is sent before the refresh finishes.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            CheckOnlineStatus();
            // Call backend to see if any changes have been made every time the Main Page appears
            if (!userModelUpdated)
            {
                UpdateUserAndProfileImageFromBackend();
                MessagingCenter.Send(this, "UserUpdated");
            }
        }

        void ButtonNotifications_OnClicked(System.Object sender, System.EventArgs e)
        {
            DisplayAlert("Notifications", "You don't currently have any notifications.", "Close");
        }

        /// <summary>
        /// Reads the status from the backend and shows exactly one of the two buttons: btnOnline
        /// when the user is Online, btnOffline for any other status.
        /// </summary>
        async void CheckOnlineStatus()
        {
            User user = await ApiService.GetUser(await UserMethods.GetUserUUIDAsync());

            if (user.CurrentStatus == OnlineStatus.Online)
            {
                btnOffline.IsVisible = false;
                btnOnline.IsVisible = true;
            } else
            {
                btnOffline.IsVisible = true;
                btnOnline.IsVisible = false;
            }
        }

        void OnDocs_ItemTapped(object sender, ItemTappedEventArgs e)
        {
        }

        void OnAnswerCall_Clicked(object sender, EventArgs e)
        {
            // Clearing the flag stops the bounce timer on its next tick.
            _allowCallControlAnimation = false;

            AnswerIncomingCallNow();
        }

        /// <summary>
        /// Marks the call accepted on the backend and keeps the returned consultation in memory and
        /// in preferences. It then shrinks the panel away and opens the video call page with this
        /// page and the consultation. The poll stays paused, because
        /// _busyWithConsultationInProgress is still true.
        /// </summary>
        private async void AnswerIncomingCallNow()
        {
            UserDialogs.Instance.ShowLoading("Responding to call, please wait a moment", MaskType.Black);

            // The server's reply replaces the local consultation, so the steps that follow use its
            // state.
            consultation = await ApiService.SetConsultationStatus(consultation.UCID, ConsultationStatus.DoctorAcceptedCallRequest);
            await ConsultationMethods.StoreConsultationInPreferencesAsync(consultation);

            await Task.Delay(500);

            UserDialogs.Instance.HideLoading();

            // Awaited so the panel finishes shrinking before it is hidden.
            await gridCallControl.ScaleTo(0, 500, Easing.CubicOut);
            gridCallControl.IsVisible = false;

            Navigation.PushModalAsync(new Component_VideoCallPageDoctor(this, consultation));
        }

        /// <summary>
        /// Reads the selection as a Script. When the cast throws, the catch clears the selection
        /// and returns. Either way nothing stays selected, so the same row can be tapped again.
        /// </summary>
        void OnConsultations_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            Script selectedScript = new Script();
            try
            {
                if (lvConsultations.SelectedItem != null)
                {
                    selectedScript = (Script)lvConsultations.SelectedItem;
                }
            }
            catch (Exception)
            {
                lvConsultations.SelectedItem = null;
                return;
            }

            lvConsultations.SelectedItem = null;
        }

        /// <summary>
        /// Shown while online, so tapping it sends Offline. The request is not awaited, and the
        /// buttons swap after a fixed 1-second wait whatever the backend answers.
        /// </summary>
        async void ButtonOnline_Clicked(System.Object sender, System.EventArgs e)
        {
            UserDialogs.Instance.ShowLoading("Updating Status", MaskType.Black);

            RestService.For<IRefitApi>(Constants.ApiUrl).SetOnlineStatus(await UserMethods.GetUserUUIDAsync(), OnlineStatus.Offline, await AuthHelper.GetAuthTokenHeader());

            await Task.Delay(1000);
            UserDialogs.Instance.HideLoading();

            btnOnline.IsVisible = false;
            btnOffline.IsVisible = true;
        }

        /// <summary>
        /// Mirror of ButtonOnline_Clicked: it sends Online and swaps the buttons the other way.
        /// </summary>
        async void ButtonOffline_Clicked(System.Object sender, System.EventArgs e)
        {
            UserDialogs.Instance.ShowLoading("Updating Status", MaskType.Black);

            RestService.For<IRefitApi>(Constants.ApiUrl).SetOnlineStatus(await UserMethods.GetUserUUIDAsync(), OnlineStatus.Online, await AuthHelper.GetAuthTokenHeader());

            await Task.Delay(1000);
            UserDialogs.Instance.HideLoading();

            btnOffline.IsVisible = false;
            btnOnline.IsVisible = true;
        }

        /// <summary>
        /// Reloads with the filter the button currently shows, lowered back to "all", "paid" or
        /// "unpaid". UpdateConsultations is not awaited, so IsRefreshing turns false as soon as
        /// that call first yields.
        /// </summary>
        async void lvConsultations_Refreshing(object sender, EventArgs e)
        {
            lvConsultations.IsRefreshing = true;
            this.UpdateConsultations(btnFilter.Text.ToLower());
            lvConsultations.IsRefreshing = false;
        }

        async void lvHistory_Refreshing(object sender, EventArgs e)
        {
        }

        #region CompleteConsult

        /// <summary>
        /// Called with a consultation's id. It clears both busy flags so the incoming poll resumes,
        /// loads the consultation, and shows the completion panel with the patient and the stated
        /// reason.
        /// </summary>
        public async void CompleteConsultationCallDialog(string ucid)
        {
            _busyWithIncomingRequestCheck = false;
            _busyWithConsultationInProgress = false;

            // _ucid is the consult the fee is charged to and the one the script and sick note
            // uploads attach to.
            _ucid = ucid;

            var consult = await ApiService.GetConsultation(ucid);
            consultation = consult;

            gridCompleteConsultation.BindingContext = consult.Patient;
            lblCompleteConsultationReason.Text = consult.StatedReason;

            // Hiding the panel and zeroing its scale before showing it again makes it grow from
            // nothing, even if it was already visible.
            gridCompleteConsultation.IsVisible = false;
            gridCompleteConsultation.Scale = 0;
            gridCompleteConsultation.IsVisible = true;

            await gridCompleteConsultation.ScaleTo(1, 500, Easing.CubicOut);
        }

        #endregion

        void RatePicker_OnSelectedIndexChanged(object sender, EventArgs e)
        {
            
        }

        void ButtonCompleteConsultationAndSetToPatientPending_OnClicked(object sender, EventArgs e)
        {
            this.CompleteConsultationAndSetToPatientPending();
        }

        /// <summary>
        /// Reads the chosen rate and sends status DoctorFinished with that fee in ZAR for _ucid. It
        /// then resets the completion panel and refreshes the list.
        /// </summary>
        private async void CompleteConsultationAndSetToPatientPending()
        {
            try {
                UserDialogs.Instance.ShowLoading("Finalizing Consultation", MaskType.Black);
                await Task.Delay(750); // Artificial delay

                double price = 0.00;

                // Throws if no rate is picked; the catch then tells the doctor and leaves the form
                // open without saving the fee.
                var rateString = ratePicker.SelectedItem.ToString();

                // The picker text sets the fee: text containing "150" gives 150.0 and text
                // containing "300" gives 300.0. The 300 check runs second, so it wins if both
                // appear; text with neither leaves 0.00.
                if (rateString.Contains("150"))
                {
                    price = 150.0;
                }
                if (rateString.Contains("300"))
                {
                    price = 300.0;
                }

                await ApiService.SetStatusAmountAndCurrency(_ucid, ConsultationStatus.DoctorFinished, price, "ZAR");

                UserDialogs.Instance.ShowLoading("Requesting Payment", MaskType.Black);
                await Task.Delay(750); // Artificial delay
                UserDialogs.Instance.ShowLoading("Consultation Completed", MaskType.Black);
                await Task.Delay(750); // Artificial delay

                UserDialogs.Instance.HideLoading();

                // Set Buttons Back To Default
                gridCompleteConsultation.IsVisible = false;
                // Clearing the tick icons and the rate readies the panel for the next
                // consultation.
                btnCaptureScript.ImageSource = "";
                btnCaptureSickNote.ImageSource = "";
                ratePicker.SelectedItem = null;

            } catch(Exception)
            {
                // Any exception lands here, including a failed status update, and the panel stays
                // open.
                UserDialogs.Instance.HideLoading();
                await DisplayAlert("Consultation", "The consultation could not be completed. Please select a rate and try again.", "OK");
                return;
            }
            // Runs only after the try succeeded, so the list refreshes and the form closes.
            this.UpdateConsultations("all");

            UserDialogs.Instance.HideLoading();

            // Set Buttons Back To Default
            gridCompleteConsultation.IsVisible = false;
            btnCaptureScript.ImageSource = "";
            btnCaptureSickNote.ImageSource = "";
        }

        #region Upload Script & SickNote

        void ButtonSelectAndUploadScipt_OnClicked(object sender, EventArgs e)
        {
            this.SelectAndUploadScript();
        }

        void ButtonSelectAndUploadSickNote_OnClicked(object sender, EventArgs e)
        {
            this.SelectAndUploadSickNote();
        }

        /// <summary>
        /// Takes a photo, uploads it, and attaches it as a Script document to the _ucid
        /// consultation. A green tick on the button confirms success.
        /// </summary>
        private async void SelectAndUploadScript()
        {
            string path = "";

            // Photos are medium size, capped at 320 pixels. ConfigureAwait(true) resumes on the
            // captured context, which the dialog and button updates below run on.
            var mediaPhotoFile = await Plugin.Media.CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
            {
                Directory = "bridaNiaScript",
                Name = "bridaNiaScript.png",
                RotateImage = false,
                PhotoSize = Plugin.Media.Abstractions.PhotoSize.Medium,
                MaxWidthHeight = 320
            }).ConfigureAwait(true);

            // Capture was cancelled
            if (mediaPhotoFile == null)
            {
                return;
            }

            // UI update media capture
            path = mediaPhotoFile.Path;

            // Show Loader
            UserDialogs.Instance.ShowLoading("Uploading Script", MaskType.Black);

            AzureScriptStorage azureUtil = new AzureScriptStorage();

            string scriptUrl = await azureUtil.UploadImage(path);
            // An empty URL is how the upload reports failure; the doctor is told and nothing is
            // attached.
            if (scriptUrl == "")
            {
                UserDialogs.Instance.HideLoading();
                await DisplayAlert("Script", "The script could not be uploaded. Please try again.", "OK");
                return;
            }

            Document document = new Document();
            document.Url = scriptUrl;
            document.Type = DocumentType.Script;
            document.DtUtcCreated = DateTimeOffset.Now;
            // Uses _ucid, which CompleteConsultationCallDialog set, so uploads go
            // to the consult being completed.
            document.UCID = _ucid;
            // Each document gets a fresh id made of "document_" followed by a new GUID.
            document.UDID = "document_" + System.Guid.NewGuid().ToString();

            await ApiService.AddDocumentToConsultation(document.UCID, document);

            UserDialogs.Instance.HideLoading();

            btnCaptureScript.ImageSource = "icGreenTickImage.png";

            Logger.DebugMsg("Script URL:" + scriptUrl);
        }

        /// <summary>
        /// Follows the same flow as SelectAndUploadScript, with its own camera folder and file
        /// name, and attaches the photo as a SickNote document. It uses the same storage class as
        /// scripts.
        /// </summary>
        private async void SelectAndUploadSickNote()
        {
            string path = "";

            var mediaPhotoFile = await Plugin.Media.CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
            {
                Directory = "bridaNiaSickNote",
                Name = "bridaNiaSickNote.png",
                RotateImage = false,
                PhotoSize = Plugin.Media.Abstractions.PhotoSize.Medium,
                MaxWidthHeight = 320
            }).ConfigureAwait(true);

            // Capture was cancelled
            if (mediaPhotoFile == null)
            {
                return;
            }

            // UI update media capture
            path = mediaPhotoFile.Path;

            UserDialogs.Instance.ShowLoading("Uploading Sick Note", MaskType.Black);

            AzureScriptStorage azureUtil = new AzureScriptStorage();
            string sickNoteUrl = await azureUtil.UploadImage(path);
            if (sickNoteUrl == "")
            {
                UserDialogs.Instance.HideLoading();
                await DisplayAlert("Sick Note", "The sick note could not be uploaded. Please try again.", "OK");
                return;
            }

            Document document = new Document();
            document.Url = sickNoteUrl;
            document.Type = DocumentType.SickNote;
            document.DtUtcCreated = DateTimeOffset.Now;
            document.UCID = _ucid;
            document.UDID = "document_" + System.Guid.NewGuid().ToString();

            await ApiService.AddDocumentToConsultation(document.UCID, document);

            UserDialogs.Instance.HideLoading();

            Logger.DebugMsg("SickNote URL:" + sickNoteUrl);

            btnCaptureSickNote.ImageSource = "icGreenTickImage.png";
        }

        #endregion
    }
}
