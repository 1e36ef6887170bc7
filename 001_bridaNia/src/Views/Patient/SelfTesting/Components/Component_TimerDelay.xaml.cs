/*
 * Shows a countdown for a self-test. The constructor starts a one-second repeating timer. Each
 * tick recomputes the time left until the test's control time plus a delay and shows it in
 * lblTimeLeft. On expiry it marks the test "timer_completed", stores it in preferences and asks
 * the controller to advance the stage.
 */
using ImageCircle.Forms.Plugin.Abstractions;
using bridaNia.Api.Models;
using bridaNia.Helpers;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;
using Xamarin.Forms.Xaml;

namespace bridaNia.Views.Patient.SelfTesting.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Component_TimerDelay : ContentView
    {
        SelfTestController controller;
        SelfTest selfTest;
        /// <summary>
        /// Makes the completion steps run once, even though ticks continue until the timer callback
        /// sees the new progress value.
        /// </summary>
        bool timerHasCompleted = false;
        
        public Component_TimerDelay(SelfTestController _controller, SelfTest _selfTest)
        {
            InitializeComponent();
            controller = _controller;
            selfTest = _selfTest;
            
            StartControlLineTimer();
            
        }

        private async void StartControlLineTimer()
        {
            await Task.Delay(50);
            Console.WriteLine("------ Starting Control Timer");
            Device.StartTimer(TimeSpan.FromMilliseconds(1000), () =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    UpdateControlLineTimeLeft();
                });

                // The update was only queued on the main thread and may not have run yet, so the
                // timer usually stops one tick after completion is set.
                if (selfTest.TestProgress == "timer_completed")
                    return false;

                return true; // To continue with the timer
            });
        }

        private async void UpdateControlLineTimeLeft()
        {
            DateTimeOffset currentDtOffset = DateTimeOffset.Now;

            // PROD = 15 Minutes
            // UAT/UAT2 = 5 seconds
            // ANDROID UAT/UAT2 = 5 seconds
            // IOS UAT/UAT2 = 5 seconds
            DateTimeOffset timerExpiryDtOffset = DateTimeOffset.Now;
            // The delay is 15 minutes only when the lower-cased API URL contains "prod". Both
            // platform branches use 5 seconds.
            if (!Constants.ApiUrl.ToLower().Contains("prod"))
            {
                if (DeviceInfo.Platform == DevicePlatform.iOS)
                    timerExpiryDtOffset = selfTest.DtControlUtc.AddSeconds(5);
                else
                    timerExpiryDtOffset = selfTest.DtControlUtc.AddSeconds(5);
            }
            else
                timerExpiryDtOffset = selfTest.DtControlUtc.AddMinutes(15);

            if (currentDtOffset.Ticks > timerExpiryDtOffset.Ticks)
            {
                if (!timerHasCompleted)
                {
                    // Set before the await, so a tick arriving while the test is being stored
                    // skips this block.
                    timerHasCompleted = true;
                    Console.WriteLine("--------Setting timer_completed");
                    selfTest.TestProgress = "timer_completed";

                    await SelfTestMethods.StoreSelftestInPreferencesAsync(selfTest);

                    controller.ProgressSelfTestStage(false);
                } 
            }
            else
            {
                // Subtracting DateTimeOffsets compares instants. For example, 90 seconds remaining
                // gives Minutes 1 and Seconds 30, shown as "1 MINUTES 30 SECONDS LEFT".
                TimeSpan  dateTimeOffsetDuration = timerExpiryDtOffset - currentDtOffset;

                lblTimeLeft.Text = String.Format("{0} MINUTES {1} SECONDS LEFT",
                    dateTimeOffsetDuration.Minutes,
                    dateTimeOffsetDuration.Seconds);
            }

        }
    }
}
