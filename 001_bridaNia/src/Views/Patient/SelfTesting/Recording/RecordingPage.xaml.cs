/*
 * Guides a user through video-recording a self-test in a routed Vonage session. On appearing, the
 * page creates a session with always-on archiving through the server SDK, passes its ID and a
 * token to the device client, and starts it; if the start succeeds, a three-step guide is shown
 * and advanced by Next. Ending the call, either after the user confirms or when the renderer is
 * detached, closes the session. Unless the user cancelled, it then looks up the session's archive,
 * stores the archive and session IDs on the SelfTest, saves it to preferences and closes the
 * modal.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Acr.UserDialogs;
using bridaNia.Api.Models;
using bridaNia.Helpers;
using Newtonsoft.Json;
using OpenTokSDK;
using Syncfusion.XForms.ProgressBar;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Vonage;
using Xamarin.Forms.Xaml;
using bridaNia.Api;

namespace bridaNia.Views.Patient.SelfTesting.Recording
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RecordingPage : ContentPage
    {
        /// <summary>
        /// Flipped on each "Renderer" property change: the first change sets it true, the next sets
        /// it false and ends the call.
        /// </summary>
        bool _isRendererSet;
        string sessionId = "";
        OpenTok _OpenTok;

        Guid archiveId;

        /// <summary>
        /// Values 1 to 3 select the guide text in UpdateDisplay; OnNext increments it.
        /// </summary>
        int recordingStep = 1;

        SelfTest selfTest;

        /// <summary>
        /// Set only by the cancel dialog; when true, OnEndCall closes the session without saving
        /// anything.
        /// </summary>
        bool recordingCancellation;

        /// <summary>
        /// Reset whenever a session is created and set by the first OnEndCall, so repeated end
        /// triggers return immediately.
        /// </summary>
        bool callEnded;
        
        public RecordingPage(SelfTest _selfTest)
        {
            InitializeComponent();
            selfTest = _selfTest;
            // Unsubscribed in OnEndCall only on the non-cancelled path.
            CrossVonage.Current.MessageReceived += OnMessageReceived;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            
            // Runs on every appearance, so each appearance creates a new session.
            ConfigureAndStart();
        }


        async void ConfigureAndStart()
        {
            ConfigureRecordingApi();
        }

        public async void Start()
        {
            // If the client cannot start, the guide is never shown.
            bool started = CrossVonage.Current.TryStartSession();

            if (!started)
            {
                return;
            }
            UpdateDisplay();
        }

        public async void ConfigureRecordingApi()
        {
            int apiKeyId = 0;
            string apiSecret = "YOUR_API_SECRET";

            CrossVonage.Current.ApiKey = apiKeyId.ToString();
            _OpenTok = new OpenTok(apiKeyId, apiSecret);

            sessionId = "";
            callEnded = false;
            // With ArchiveMode.ALWAYS the session is archived automatically, which lets OnEndCall
            // find the recording by session ID without starting an archive itself.
            Session session = _OpenTok.CreateSession("", MediaMode.ROUTED, ArchiveMode.ALWAYS);
            sessionId = session.Id;
            Logger.DebugMsg("SessionID: " + sessionId);
            string token = session.GenerateToken();
            // Both values are assigned before Start calls TryStartSession.
            CrossVonage.Current.SessionId = sessionId;
            CrossVonage.Current.UserToken = token;
            Start();
        }

        async void OnEndCall(object sender, EventArgs e)
        {
            if (callEnded)
            {
                return;
            }
            callEnded = true;
            
            // The session is closed before the archive is looked up.
            CrossVonage.Current.EndSession();

            if (!recordingCancellation)
            {
                ArchiveList archives = _OpenTok.ListArchives(0, 1, sessionId);
                Logger.DebugMsg("Post end Archive:" + JsonConvert.SerializeObject(archives.FirstOrDefault()));

                CrossVonage.Current.MessageReceived -= OnMessageReceived;

                // FirstOrDefault yields null when no archive has been listed for this session, in
                // which case no archive ID is stored; the listing asks for at most one archive (offset 0,
                // count 1).
                selfTest.VideoArchiveID = archives.FirstOrDefault()?.Id.ToString();
                selfTest.VideoSessionID = this.sessionId;

                selfTest.VideoProcessingRequired = true;

                await SelfTestMethods.StoreSelftestInPreferencesAsync(selfTest);

                // Waits one second before the modal is popped.
                await Task.Delay(1000);
                Navigation.PopModalAsync();
            }
        }

        async void OnEndCallConfirmation(object sender, EventArgs e)
        {
            bool answer = await DisplayAlert("Confirmation", "Have you recorded the testing process as per the instructions and added the 4 drops to the test cartridge?", "Yes - Continue", "Continue Recording");
            if (answer)
            {
                // Only "Yes - Continue" ends the call; the other answer leaves the recording
                // running.
                OnEndCall(this, EventArgs.Empty);
            }
        }

        void OnMessage(object sender, EventArgs e)
        {
            CrossVonage.Current.TrySendMessage("Path.GetRandomFileName: " + Path.GetRandomFileName());
        }

        void OnSwapCamera(object sender, EventArgs e)
        {
            CrossVonage.Current.CycleCamera();
        }
        void OnShareScreen(object sender, EventArgs e)
        {
            // Toggles between camera and screen share; any type other than Camera becomes Camera.
            CrossVonage.Current.PublisherVideoType = CrossVonage.Current.PublisherVideoType == VonagePublisherVideoType.Camera ? VonagePublisherVideoType.ScreenShare : VonagePublisherVideoType.Camera;
        }

        void OnMessageReceived(string message)
        {
            DisplayAlert("Random message received", message, "OK");
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // For example, attaching sets the flag true and does nothing else, while detaching
            // sets it false and calls OnEndCall; if the call was already ended, the callEnded
            // guard returns immediately.
            if (propertyName == "Renderer")
            {
                _isRendererSet = !_isRendererSet;
                if (!_isRendererSet)
                {
                    OnEndCall(this, EventArgs.Empty);
                }
            }
        }

        async void CancelRecording_OnClicked(object sender, System.EventArgs e)
        {

            bool answer = await DisplayAlert("Cancel Recording", "Are you sure you wish to cancel this recording?", "Cancel", "Continue Recording");
            if (answer)
            {
                // The flag is set before popping, so any later OnEndCall ends the session but
                // skips saving.
                recordingCancellation = true;
                Navigation.PopModalAsync();
            }
        }

        async void UpdateDisplay()
        {
            if (recordingStep == 1)
            {
                // Step 1 waits three seconds after start, then fades the guide in from transparent
                // over one second.
                await Task.Delay(3000);

                gridGuide.Opacity = 0;
                gridGuide.IsVisible = true;
                await gridGuide.FadeTo(1, 1000, Easing.CubicOut);
            }
            else if (recordingStep == 2)
            {
                // The guide is shrunk to half size over 250 ms, its text is swapped, and then it
                // is grown back.
                await gridGuide.ScaleTo(0.5, 250, Easing.CubicOut);
                LblHeader.Text = "Step 2/3 - Display Test Cassette";
                LblSubText.Text = "Show your cartridge to the camera so that the QR/Barcode is clearly visible";
                await gridGuide.ScaleTo(1, 250, Easing.CubicOut);
            }
            else if (recordingStep == 3)
            {
                await gridGuide.ScaleTo(0.5, 250, Easing.CubicOut);
                LblHeader.Text = "Step 3/3 - Complete your test";
                LblSubText.Text = "Follow the test-kit instructions whilst recording the process. Please end the recording once the specimen has been added to the cartridge";
                // Hiding Next at step 3 keeps recordingStep from going past 3, where UpdateDisplay
                // would change nothing.
                BtnNext.IsVisible = false;
                BtnEndTest.IsVisible = true;
                await gridGuide.ScaleTo(1, 250, Easing.CubicOut);
            }
        }

        void OnNext(object sender, EventArgs e)
        {
            recordingStep++;
            UpdateDisplay();
        }
    }
}
