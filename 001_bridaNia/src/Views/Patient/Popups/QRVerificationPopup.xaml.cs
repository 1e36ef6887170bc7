/*
 * Shows one test result in a popup. The constructor converts the tested date to local time and
 * marks expired results. Each time the page appears, it fills the name, result and test type
 * labels in upper case and picks a colour and icon from the result. The certificate button opens
 * the certificate URL in a PDF popup, or shows a notice when there is none. Closing the page
 * broadcasts "VerificationClosing".
 */
using System;
using System.Threading.Tasks;
using bridaNia.Api.Models;
using bridaNia.Views.Patient.Misc;
using Plugin.XamarinFormsSaveOpenPDFPackage;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bridaNia.Views.Patient.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QRVerificationPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        public TestResult _TestResult;
        
        public QRVerificationPopup(TestResult testResult)
        {
            InitializeComponent();

            // This changes the caller's object, so later bindings to FrameTest show the converted
            // local date.
            testResult.TestedDate = testResult.TestedDate.ToLocalTime();
            
            _TestResult = testResult;

            try
            {
                if (testResult.ExpiryDate != null)
                {
                    // The expiry is compared with UTC now, so it is treated as UTC; nothing here
                    // hides imgExpired again.
                    if (testResult.ExpiryDate != null && testResult.ExpiryDate < DateTime.UtcNow)
                    {
                        imgExpired.IsVisible = true;
                    }
                }
                
            }
            catch (Exception e)
            {
                
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // This runs on every appearance, so the labels are refilled from _TestResult after a
            // child popup closes.
            InitPage();
        }

        private async void InitPage()
        {
            try
            {
                FrameTest.BindingContext = _TestResult;
                labelName.Text = _TestResult.TmpName.ToUpper();

                labelResult.Text = _TestResult.Result.ToUpper();
                labelTestType.Text = _TestResult.TestType.ToUpper();
                
                // The comparison uses the upper-cased text, so "negative" also matches; any other
                // value, such as "PENDING", gets Sienna and the question icon.
                if (labelResult.Text == "NEGATIVE")
                {
                    labelResult.TextColor = Color.Green;
                    imageStatus.Source = "imgCircleTick100.png";
                }
                else if (labelResult.Text == "POSITIVE")
                {
                    labelResult.TextColor = Color.Red;
                    imageStatus.Source = "imgCircleX100.png";
                }
                else
                {
                    labelResult.TextColor = Color.Sienna;
                    imageStatus.Source = "imgCircleQuestion100.png";
                }
                
                avatarView.Source = _TestResult.TmpAvatar;
            }
            catch (Exception e)
            {
                
            }
        }
        
        private async void ShowPdfAsync(string pdfURL)
        {
            // A null or empty URL gives the notice instead of opening the viewer.
            if (string.IsNullOrEmpty(pdfURL))
            {
                await DisplayAlert("Notification", "Unfortunately no online certificate has been generated for this test.", "OK");
            }
            
            else
            {
                await Navigation.PushPopupAsync(new PdfViewerPopup(pdfURL));
            }
        }

        private async void ViewCertificate_OnClicked(object sender, EventArgs e)
        {
            ShowPdfAsync(_TestResult.CertificateUrl);
        }

        private async void Close_OnClicked(object sender, EventArgs e)
        {
            await Task.Delay(100);
            Navigation.PopPopupAsync();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The popup itself is the sender, so subscribers keyed on QRVerificationPopup receive
            // this.
            MessagingCenter.Send(this, "VerificationClosing");
        }
    }
}
