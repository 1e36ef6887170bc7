/*
 * Shows one test result in a popup. The constructor stores the result, and each time the page
 * appears InitPage fills the name, local test time, type and result labels, then picks a colour
 * and icon from the result. The certificate button opens the result's certificate URL in a PDF
 * viewer popup, or shows an alert when there is none. The close button pops this popup.
 */
using System;
using System.Net.Http;


using Rg.Plugins.Popup.Extensions;

using Xamarin.Forms;

using bridaNia.Api.Models;
using Xamarin.Forms.Xaml;

namespace bridaNia.Views.Patient.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TestNotificationPopup
    {
        public TestResult _TestResult;

        public TestNotificationPopup(TestResult testResult)
        {
            InitializeComponent();       
            _TestResult = testResult;     
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, so the labels are refilled from _TestResult each time.
            InitPage();
        }

        private async void InitPage()
        {
            try
            {
                labelName.Text = _TestResult.TmpName.ToUpper();
                labelDT.Text = _TestResult.TestedDate.ToLocalTime().ToString();
                var timeNow = DateTime.UtcNow;
                labelResult.Text = _TestResult.Result.ToUpper();
                labelTestType.Text = _TestResult.TestType.ToUpper();

                // The result was upper-cased first, so "negative" matches here; any other value,
                // such as "Inconclusive", gets the Sienna question-mark icon.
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

                
            }
            catch (Exception ex)
            {


            }
        }

        private async void ShowPdfAsync(string pdfURL)
        {
            // A null or empty URL shows an alert and opens no viewer.
            if(string.IsNullOrEmpty(pdfURL))
            {
                this.DisplayAlert("Notification", "Unfortunately no online certificate has been generated for this test.", "OK"); return;
            }

            await this.Navigation.PushPopupAsync(new bridaNia.Views.Patient.Misc.PdfViewerPopup(pdfURL));

        }

        void ViewCertificate_OnClicked(object sender, EventArgs e)
        {
            ShowPdfAsync(_TestResult.CertificateUrl);
           
        }

        void Close_OnClicked(object sender, EventArgs e)
        {
            Navigation.PopPopupAsync();
        }

    }
}
