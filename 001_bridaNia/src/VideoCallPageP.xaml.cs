using Acr.UserDialogs;
using Xamarin.Forms.Vonage;
using bridaNia.Api.Models;
using bridaNia.Helpers;
using bridaNia.Services;
using OpenTokSDK;
using Refit;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;
using Xamarin.Forms.Xaml;

namespace bridaNia
{
    public partial class Component_VideoCallP : ContentView
    {
        bool _isRendererSet;
        OpenTok _OpenTok;
        Guid archiveId;
        bool recordingCancellation;
        string sessionId = "";

        bool _BusyWithCheck = false;

        int recordingStep = 1;

        bridaNia.Views.Patient.VideoConsultations.VideoConsultationController controller;
        bridaNia.Api.Models.Consultation consultation;

        public Component_VideoCallP(bridaNia.Views.Patient.VideoConsultations.VideoConsultationController _controller, bridaNia.Api.Models.Consultation _consultation) {
            InitializeComponent();

            controller = _controller;
            consultation = _consultation;



            InitPage();

            StartAfterDelay();
        }

        //
        // Timer for Screen Status Updates
        //
        async void Init_CheckForUpdatedStatus_Timer()
        {
            // Runs every 2000 ms on the UI thread. Both branches return true, so the timer keeps
            // ticking for the life of the app, and only the busy flag gates the work.
            Device.StartTimer(TimeSpan.FromMilliseconds(2000), () =>
            {
                if (_BusyWithCheck == false)
                {
                    // Not awaited. The busy flag is still set before the first await inside the
                    // check, so the next tick skips until this fetch completes.
                    CheckForUpdatedStatusAsync();
                    return true;
                }
                return true;
            });
        }

        // UPDATE STATUS
        async Task<bool> CheckForUpdatedStatusAsync() {
            _BusyWithCheck = true;

            // Get Consultation Object
            Api.Models.Consultation newConsultation = await ApiService.GetConsultation(consultation.UCID);
            
            // A null fetch changes nothing. The flag is cleared below and the next tick tries
            // again.
            if (newConsultation != null)
            {
                // IF Consultation Status Changed
                if (newConsultation.ConsultationStatus != consultation.ConsultationStatus)
                {
                    // Switch on Consultation Status
                    if (newConsultation.ConsultationStatus == Api.Models.ConsultationStatus.DoctorAccepted) {
                        // Start Session
                        GenerateTokenAndStartSession();

                        // Send Status that we are starting session
                        Api.Models.Consultation statusUpdate = await ApiService.SetConsultationStatus(consultation.UCID, Api.Models.ConsultationStatus.PatientHasJoined);

                        // Update Consultation Progress
                        this.consultation.ConsultationProgress = "patient_consultation_inprogress";
                        // Copying the status the server returned keeps the next poll from seeing a
                        // change again and re-entering this branch. Otherwise it would start the
                        // session and post PatientHasJoined a second time.
                        this.consultation.ConsultationStatus = statusUpdate.ConsultationStatus;

                        // Hide Control Row
                        await gridCallControl.ScaleTo(0, 500, Easing.CubicOut);
                    }
                    else if (newConsultation.ConsultationStatus == Api.Models.ConsultationStatus.Ended) {
                        // End Vonage
                        CrossVonage.Current.EndSession();

                        // Update Consultation Progress
                        this.consultation.ConsultationProgress = "consultation_completed_pending";
                        // Set locally before storing so the saved copy read by later pages already
                        // shows the call as ended.
                        this.consultation.ConsultationStatus = Api.Models.ConsultationStatus.Ended;

                        // Save Updated Progress for current consult before progressing
                        await ConsultationMethods.StoreConsultationInPreferencesAsync(this.consultation);

                        // Signal End of Call
                        controller.ProgressConsultationStage(false);

                        // Stop Checking Here
                        return false;
                    }
                }
            }

            _BusyWithCheck = false;
            return true;
        }

        //
        // Init Page with Doctor Info and Customer AccountInfo
        //
        private async void InitPage() {
            lblDoctor.Text = consultation.Doctor.Title.ToUpper() + " " + consultation.Doctor.Name.ToUpper() + " " + consultation.Doctor.Surname.ToUpper();

            // Set Consult Doctor Name to upper - we didnt pull it from the list, we have passed in the whole doctor object.
            consultation.Doctor.Name = consultation.Doctor.Name.ToUpper();
            // The Doctor object is shared with the consultation and bound below, so the stored and
            // displayed names stay uppercase. Title, Name and Surname must be non-null for
            // ToUpper.
            consultation.Doctor.Surname = consultation.Doctor.Surname.ToUpper();

            // Statuses other than Offline and Available keep whatever text and colour they already
            // had.
            if (consultation.Doctor.CurrentStatus == OnlineStatus.Offline)
            {
                consultation.Doctor.StatusText = "OFFLINE";
                consultation.Doctor.StatusColour = "#AB0000";
            }
            else if (consultation.Doctor.CurrentStatus == OnlineStatus.Available)
            {
                consultation.Doctor.StatusText = "AVAILABLE NOW";
                consultation.Doctor.StatusColour = "#06A003";
            }

            // Bound after the status fields are set so the first render shows them.
            gridCallControl.BindingContext = consultation.Doctor;
            gridCallControl.IsVisible = true;
        }

        //
        // Wait for the Page to fully open before starting consult
        //
        private async void StartAfterDelay()
        {
            // Gives the page 100 ms to finish opening before the session is created.
            await Task.Delay(100);

            ConfigureConsultationAndGenerateSession();
        }

        //
        // Remove X Overlay after a delay
        //
        private async void HideVideoOverlay()
        {
            await Task.Delay(1000);
            tokOverlay.IsVisible = false;
        }

        //
        // 1
        // Generate Session - Start here
        //
        private async void ConfigureConsultationAndGenerateSession() {
            // Configure API
            ConfigureVonageApi();
        }

        //
        // 2
        // CONFIGURE VONAGE
        //
        public async void ConfigureVonageApi() {
            // OPENTOK API
            var apiKey = 0; // placeholder: Vonage project API key
            string apiSecret = "YOUR_OPENTOK_API_SECRET";

            // The Vonage plugin takes the key as a string, while the OpenTok client takes it as an
            // int.
            CrossVonage.Current.ApiKey = apiKey.ToString();
            _OpenTok = new OpenTok(apiKey, apiSecret);

            // Start the Session
            sessionId = "";
            var session = _OpenTok.CreateSession("", MediaMode.RELAYED, ArchiveMode.MANUAL);
            // The session id must be set before the consultation is posted, because the server
            // receives it there. The token is also generated for this same id once the doctor
            // accepts.
            sessionId = session.Id;
            Logger.DebugMsg("Patient Init SessionID: " + sessionId);
            Console.WriteLine("SessionID: " + sessionId);

            // Create Consultation Object with the new Session ID
            // and post it to the API to contact the available doctors
            CreateConsultationAndContactDoctor();
        }

        // 3a
        private async void CreateConsultationAndContactDoctor() {
            // Create new Consult (used OwnerPatient and ClinicLocation when calling from Controller)
            consultation.SessionID = sessionId;

            // CAll Type is Now
            consultation.Type = Api.Models.ConsultationType.Now;

            // First Contact - API Changes Status to Initiated and Now Contacts Dr - iOS App with Consult Contact Dr
            consultation.ConsultationStatus = Api.Models.ConsultationStatus.Initiated;

            // Post to API to Initiate Consultation Request
            consultation = await ApiService.CreateConsultation(consultation);

            // Store locally for access in other pages like post call
            await ConsultationMethods.StoreConsultationInPreferencesAsync(consultation);

            // Start Checking Timer
            Init_CheckForUpdatedStatus_Timer();
        }

        //
        // Create Token and Start Session
        //
        // 3b
        //
        public async void GenerateTokenAndStartSession() {
            // Create Token
            var token = _OpenTok.GenerateToken(sessionId, OpenTokSDK.Role.PUBLISHER, 0, null, null);
            Logger.DebugMsg("Patient Token generated");
            Console.WriteLine("Token generated");

            // Set Vonage Values
            CrossVonage.Current.SessionId = sessionId;
            // Both values must be in place before Start calls TryStartSession.
            CrossVonage.Current.UserToken = token;

            // Open Session
            Start();
            
            // Hide Dr Is Calling Overlay
            UserDialogs.Instance.HideLoading();

            // Hide Control Slider
            gridCallControl.IsVisible = false;
        }

        //
        // 3c
        //
        public async void Start() {

            // On failure nothing else is attempted. The consultation status on the server is
            // already PatientHasJoined by then.
            var success = CrossVonage.Current.TryStartSession();
            if (success == false) {
                return;
            }

            UpdateDisplay();
            // The message stays up for 3000 ms before being hidden.
            UserDialogs.Instance.ShowLoading("Doctor has answered...", MaskType.Black);
            await Task.Delay(3000);
            UserDialogs.Instance.HideLoading();
        }


        // 
        // VOID - UI Update
        //
        async void UpdateDisplay() {
            if (recordingStep == 1 || recordingStep == 2)
            {
                
            }
        }

        //
        // 4
        // End Session and Go to next Screen
        //
        void OnMessageReceived(string message) {
        }

        //
        // End Call Mid-Session Bottom Button Controls
        //
        void OnEndCall_Clicked(object sender, EventArgs e) {
            EndCall();
        }

        async void EndCall() {
            UserDialogs.Instance.ShowLoading("Ending Call", MaskType.Black);

            // Only the server status is changed here. The session is ended, and the controller
            // advanced, when the polling check sees Ended and compares it with the local status.
            Api.Models.Consultation statusUpdate = await ApiService.SetConsultationStatus(consultation.UCID, Api.Models.ConsultationStatus.Ended);

            UserDialogs.Instance.HideLoading();
        }

        void OnSwapCamera_Clicked(object sender, EventArgs e)
        {
            CrossVonage.Current.CycleCamera();
        }
    }
}
