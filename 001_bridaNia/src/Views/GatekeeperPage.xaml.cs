/*
 * Runs a camera QR scanner, turns each scanned code into an identifier, looks it up through the
 * REST API and shows the result in a popup. Decoding is paused as soon as a code is read. It
 * resumes after a failed lookup, after any exception, or when the popup sends
 * "VerificationClosing", which calls InitScanner again. Leaving the page stops scanning entirely.
 */
using System;
using System.Threading.Tasks;
using bridaNia.Api.Models;
using bridaNia.DAL;
using bridaNia.Helpers;
using bridaNia.Services;
using bridaNia.Views.Patient.Popups;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Refit;
using Rg.Plugins.Popup.Extensions;
using ZXing;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;


namespace bridaNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GatekeeperPage : ContentPage
    {
        public GatekeeperPage()
        {
            InitializeComponent();
            StaticData._CertificateUrlToShow = "";
            
            SubscribeMC();
            InitScanner();
        }

        private async void InitScanner()
        {
            try
            {
                // Waits 100 ms before enabling the camera. Any exception from enabling is
                // swallowed, so the controls below are still made fully visible.
                await Task.Delay(100);
                scanner.IsScanning = true;
                scanner.IsAnalyzing = true;
            }
            catch (Exception)
            {


            }



            // Opacity is reset to full whether or not enabling succeeded, which also undoes the
            // dimming applied while the popup was open.
            scanner.Opacity = 1;
            FrameScanner.Opacity = 1;
            LabelHint.Opacity = 1;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Nothing in this page restarts scanning on reappearing; only InitScanner does, from
            // the constructor or the popup's closing message.
            scanner.IsScanning = false;
            scanner.IsAnalyzing = false;
        }

        private async void SubscribeMC()
        {
            // When the verification popup reports it is closing, scanning is re-enabled on the
            // main thread.
            MessagingCenter.Subscribe<QRVerificationPopup>(this, "VerificationClosing", sender =>
            {
                Device.BeginInvokeOnMainThread(() => { InitScanner(); });
            });
        }

        private void ZXingScannerView_OnOnScanResult(Result result)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // Analysis is switched off first so the same code is not handled again while the
                // lookup runs.
                scanner.IsAnalyzing = false;
                OpenQRValidation(result.Text);
            });
        }

        private async void OpenQRValidation(string ID)
        {
            try
            {
                string UDID = "";


                // A link to the verification host carries the identifier in its "t" query
                // parameter, so a link ending "?t=ABC" gives "ABC". Any other text is used
                // unchanged.
                if (ID.ToLower().Contains("scan-verify.example"))
                {
                    Uri url = new Uri(ID);
                    var query = System.Web.HttpUtility.ParseQueryString(url.Query);
                    UDID = query["t"];
                }
                else
                {
                    UDID = ID;
                }



                busyindicator.AnimationType = Syncfusion.SfBusyIndicator.XForms.AnimationTypes.Movie;
                busyindicator.Title = "Verifying Status";
                busyindicator.IsBusy = true;


                TestResult test = null;

                var api = RestService.For<IRefitApi>(Constants.ApiUrl);

                // Any API failure is treated like a missing result and shows the same invalid
                // message.
                try
                {
                    test = await api.GetTestViaUDID(UDID,
                        "QR_API_TOKEN_PLACEHOLDER",
                        true);
                }
                catch (Exception e)
                {
                    test = null;
                }


                if (test == null)
                {
                    busyindicator.Title = "Invalid or Expired";
                    await Task.Delay(3000);
                    busyindicator.IsBusy = false;
                    scanner.IsAnalyzing = true;
                    FrameScanner.Opacity = 1;

                    return;
                }

                var pp = new QRVerificationPopup(test);
                await Navigation.PushPopupAsync(pp);
                // The frame and hint are dimmed while the popup is shown; InitScanner restores
                // them.
                FrameScanner.Opacity = .1;

                LabelHint.Opacity = .3;
                busyindicator.IsBusy = false;
            }
            catch (Exception er)
            {
                // Other failures, such as text that is not a valid URI, resume scanning at full
                // opacity.
                FrameScanner.Opacity = 1;
                scanner.IsAnalyzing = true;
                LabelHint.Opacity = 1;
            }
        }
    }
}
