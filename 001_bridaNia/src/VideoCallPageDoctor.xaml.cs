/*
 * Runs the doctor's side of a Vonage video consultation. The constructor shows the patient's name,
 * then after a short delay builds an OpenTok client, creates a token for the consultation's
 * existing session ID and starts the session through CrossVonage. Once the session is started, a
 * two-second timer polls the API for the consultation. When its status turns Completed, the page
 * ends the session, closes itself and asks the dashboard to show the completion dialog. Ending the
 * call from this page only sets the status on the server, so closing the page is left to that
 * polling.
 */
using bridaNia.Api.Models;
using bridaNia.Helpers;
using bridaNia.Services;
using OpenTokSDK;
using System;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using System.Threading.Tasks;
using Xamarin.Forms.Vonage;

namespace bridaNia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Component_VideoCallPageDoctor : ContentPage
    {

        bool _isRendererSet = false;
        OpenTok _OpenTok;
        Guid archiveId;
        bool recordingCancellation;
        /// <summary>
        /// Set while a status check is running so timer ticks don't start overlapping API calls. It
        /// stays set after a completion is handled, which stops any further checks.
        /// </summary>
        bool _BusyWithCheck = false;

        DrDashboardPage dashboard;

        string sessionId = "";
        int recordingStep = 1;

        /// <summary>
        /// Consultation passed in by the dashboard; its status is the baseline the poller compares
        /// server updates against.
        /// </summary>
        Consultation consultation;

        public Component_VideoCallPageDoctor(DrDashboardPage _dashboard, Consultation _consultation)
        {
            InitializeComponent();

            dashboard = _dashboard;
            consultation = _consultation;

            InitPage();
            StartAfterDelay();
        }

        async void Init_CheckForUpdatedStatus_Timer()
        {
            // The callback returns true on both branches, so the timer keeps firing every two
            // seconds. The check is started without being awaited, and the busy flag decides
            // whether a tick does anything.
            Device.StartTimer(TimeSpan.FromMilliseconds(2000), () =>
            {
                if (!_BusyWithCheck)
                {
                    CheckForUpdatedStatusAsync();
                    return true;
                }
                else
                {
                    return true;
                }
            });
        }

        async Task<bool> CheckForUpdatedStatusAsync()
        {
            _BusyWithCheck = true;

            //Force check consultation
            var updatedConsultation = await ApiService.GetConsultation(consultation.UCID);
            if (updatedConsultation != null)
            {
                //Call has not ended but doctor shows he updated the consultation.
                if (updatedConsultation.ConsultationStatus != consultation.ConsultationStatus && updatedConsultation.ConsultationStatus == ConsultationStatus.Completed)
                {
                    //End This Page
                    CrossVonage.Current.EndSession();

                    // Not awaited, and it assumes this page was pushed modally; the dashboard
                    // dialog is requested right away without waiting for the pop to finish.
                    Navigation.PopModalAsync();

                    //Show Dialog
                    dashboard.CompleteConsultationCallDialog(updatedConsultation.UCID);

                    // Returns without clearing _BusyWithCheck, so every later tick skips the check
                    // and the page is not closed a second time.
                    return false;
                }
            }

            _BusyWithCheck = false;

            return true;
        }

        async void InitPage() {

            // For example, Name "Ann" and Surname "Lee" are shown as "ANN LEE".
            lblPatient.Text = consultation.Patient.Name.ToUpper() + " " + consultation.Patient.Surname.ToUpper();

        }

        async void StartAfterDelay() {
            // Connecting starts 100 ms after the constructor returns rather than inside it.
            await Task.Delay(100);
            ConfigureConsultationAndGenerateSession();
        }

        async void HideVideoOverlay()
        {
            await Task.Delay(1000);
            tokOverlay.IsVisible = false;
        }

        async void ConfigureConsultationAndGenerateSession()
        {
            ConfigureVonageApi();
        }

        public async void ConfigureVonageApi()
        {
            int apiKey = 0; // YOUR_VONAGE_API_KEY

            CrossVonage.Current.ApiKey = apiKey.ToString();
            string apiSecret = "YOUR_VONAGE_API_SECRET";
            // Create a new opentok session for our local use.
            _OpenTok = new OpenTok(apiKey, apiSecret);

            // The doctor joins the session already stored on the consultation rather than creating
            // a new one.
            sessionId = consultation.SessionID;
            Logger.DebugMsg("Doctor SessionID: " + sessionId);
            UserDialogs.Instance.ShowLoading("Connecting", MaskType.Black);
            GenerateTokenAndStartSession();
        }

        async void CreateConsultationAndContactDoctor()
        {
            consultation.SessionID = sessionId;
            consultation.Type = ConsultationType.Call;
            consultation.ConsultationStatus = ConsultationStatus.Waiting;

            consultation = await ApiService.CreateConsultation(consultation);

            await ConsultationMethods.StoreConsultationInPreferencesAsync(consultation);

            Init_CheckForUpdatedStatus_Timer();
        }

        public async void GenerateTokenAndStartSession()
        {
            // Generate a token for frontend
            string token = _OpenTok.GenerateToken(sessionId);
            Logger.DebugMsg("Doctor Token generated");

            // Both the session ID and the token must be set before Start calls TryStartSession.
            CrossVonage.Current.SessionId = sessionId;
            CrossVonage.Current.UserToken = token;
            // Start our session.
            Start();

            UserDialogs.Instance.HideLoading();
            gridCallControl.IsVisible = false;
            // Start is not awaited, so these lines run as soon as Start reaches its three-second
            // delay.
            Init_CheckForUpdatedStatus_Timer();
        }

        public async void Start()
        {
            // If the session cannot be started, no message is shown and nothing is retried.
            if (!CrossVonage.Current.TryStartSession())
                return;
            
            UserDialogs.Instance.ShowLoading("Doctor has answered...", MaskType.Black);

            await Task.Delay(3000);

            UserDialogs.Instance.HideLoading();
        }

        private void OnMessageReceived(string message)
        {

        }

        void OnEndCall_Clicked(object sender, EventArgs e)
        {
            EndCall();
        }

        /// <summary>
        /// End Call for Doctor by Setting Consultation Status to Completed
        /// </summary>
        async void EndCall()
        {
            UserDialogs.Instance.ShowLoading("Ending Call", MaskType.Black);

            // Only the server status changes here. The status poller then sees Completed, ends the
            // session and closes the page.
            await ApiService.SetConsultationStatus(consultation.UCID, ConsultationStatus.Completed);

            UserDialogs.Instance.HideLoading();
        }

        void OnSwapCamera_Clicked(object sender, EventArgs e) {
            // Switches the Vonage session to the device's next camera.
            CrossVonage.Current.CycleCamera();
        }
    }
}
