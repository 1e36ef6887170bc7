/*
 * Shows a popup with a QR code for a test result and a live clock. The constructor first puts the
 * result's URID in the code but hides it, then starts a request for a one-time code that replaces
 * the text and reveals it. A "ScanInProgress" message from the app turns the header and clock
 * green and shows "SCANNED". Closing stops the clock, pops the popup and asks the server to clear
 * the one-time code.
 */
using bridaNia.Api.Models;
using bridaNia.Helpers;
using bridaNia.Services;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;
using Xamarin.Forms.Xaml;

namespace bridaNia.Views.Patient.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QRDisplayPopup : PopupPage
    {
        readonly TestResult _TestResult;

        /// <summary>
        /// Set only by Close_OnClicked; the clock loop checks it before each tick.
        /// </summary>
        private bool _Closing = false;

        public QRDisplayPopup(TestResult testResult)
        {
            InitializeComponent();
            this._TestResult = testResult;

            QrCode.Text = testResult.URID;
            // Stays invisible until InitPage swaps in the one-time code, and stays hidden if that
            // request fails.
            this.QrCode.Opacity = 0;
            SubscribeMC();
            InitPage();
            // Not awaited, so the clock runs alongside InitPage while the constructor returns.
            UpdateTimer();
        }

        private async void SubscribeMC()
        {
            // global app sender, as there is no other page in memory that can receive this, subscribe on app, so it cant be missed if another object is listening       
            MessagingCenter.Subscribe<App>(this, "ScanInProgress", (App sender) =>
            {
                // The label changes are sent to the main thread, whatever thread the message
                // arrives on.
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.LabelHeader.BackgroundColor = Color.Green;
                    labelDT.TextColor = Color.Green;
                    // This text also acts as a flag: UpdateTimer checks it and stops overwriting
                    // the label.
                    labelDT.Text = "SCANNED";
                });
            });
        }

        private async void ConfigureTimer()
        {
            await UpdateTimer();
        }

        private async Task<bool> UpdateTimer()
        {
            // 120 one-second ticks gives about two minutes of clock updates; once _Closing is set,
            // the remaining iterations finish without waiting.
            for (int i = 0; i < 120; i++)
            {
                if (!_Closing)
                {
                    await Task.Delay(1000);
                    if (this.labelDT.Text != "SCANNED")
                        this.labelDT.Text = DateTime.UtcNow.ToLocalTime().ToLongTimeString();
                }
            }
            return true;
        }

        private async void ClearQR()
        {
            try
            {
                TestService testService = new TestService();
                await testService.ClearOTQR(_TestResult.URID);
            }
            catch (Exception ex)
            {
                // Failures are only logged, so closing the popup is not blocked.
                Logger.Exception(ex, "Error clearing QR");
            }

        }

        private async void InitPage()
        {
            try
            {
                TestService testService = new TestService();
                var otQR = await testService.RequestOTQR(_TestResult.URID);
                Logger.DebugMsg("Requested OTQR(Mobile):" + otQR);
                QrCode.Text = otQR;

                this.QrCode.Opacity = 1;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex, "Error requesting QR");
            }

        }

        private void Close_OnClicked(object sender, EventArgs e)
        {
            // Set before popping so the clock loop stops updating the labels.
            _Closing = true;
            Rg.Plugins.Popup.Extensions.NavigationExtension.PopPopupAsync(base.Navigation, true);
            ClearQR();
        }
    }
}
