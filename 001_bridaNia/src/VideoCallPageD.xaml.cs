/*
 * Shows a video consultation page. The constructor labels the page with the called user's name in
 * upper case and starts two one-second timers. One timer pulses the heart icon and shows a BPM
 * value on each tick. The other checks the video view, and once the video is running it hides the
 * overlay after a second and stops checking. Ending the call closes the Vonage session.
 */
using bridaNia.Models;
using bridaNia.ViewModels;
using Syncfusion.SfBusyIndicator.XForms;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Vonage;

namespace bridaNia
{
    public partial class VideoCallPageD : ContentPage
    {
        public bool initDone = false;
        public bool videoRunning = false;
        public bool videoRunningMsgSent = false;
        public VideoCallPageD()
        {
            InitializeComponent();
            // StaticData.callingUser, with its Name and Surname, must be set before this page is
            // built.
            lblPatient.Text = StaticData.callingUser.Name.ToUpper() + " " + StaticData.callingUser.Surname.ToUpper();

            InitTimer();

        }

        Random random = new Random();

        private async void AnimateHeartRate()
        {
            await iconHeart.ScaleTo(0.9, 25);
            await Task.Delay(20);
            await iconHeart.ScaleTo(1, 25);
            // Random.Next excludes its upper bound, so newBPM is 0 to 4 and the label shows 88 to
            // 92 BPM; for example, 3 gives 91 BPM.
            int newBPM = random.Next(0, 5);
            int calculateBPM = 88 + newBPM;
            lblHeart.Text = $"{calculateBPM} BPM";
        }

        private async void InitTimer()
        {
            // Starts the heartrate timer.
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                // Animate Heartbeat
                AnimateHeartRate();
                return true;
            });

            // Bring to view the video feed when the video consultation is running
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                if (tokVideo.IsVideoViewRunning)
                {
                    HideVideoOverlay();
                    // Returning false stops this timer, so the overlay is hidden only once, while
                    // the heart timer keeps returning true and keeps running.
                    return false;
                }
                return true;
            });

        }
        private async void HideVideoOverlay()
        {
            // Remove overlay off the screen
            await Task.Delay(1000);
            tokOverlay.IsVisible = false;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
        private void OnSendScript(object sender, EventArgs e)
        {
        }

        private void OnSickNote(object sender, EventArgs e)
        {
        }

        private void OnEndCall(object sender, EventArgs e)
        {
            CrossVonage.Current.EndSession();
        }

        private void OnMessageReceived(string message)
        {
        }
    }
}
