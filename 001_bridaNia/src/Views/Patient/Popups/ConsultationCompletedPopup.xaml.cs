/*
 * Shows a popup summarising a completed consultation: the doctor, stated reason, cost, invoice
 * number and local completion time. The consultation passed to the constructor is read when the
 * popup appears and again when the certificate button is pressed. That button searches the
 * consultation's documents for a script and opens its URL in an image viewer popup.
 */
using System;
using bridaNia.Api.Models;
using bridaNia.Views.Patient.Misc;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bridaNia.Views.Patient.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConsultationCompletedPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        public Consultation consultation;

        public ConsultationCompletedPopup(Consultation _consultation)
        {
            InitializeComponent();

            consultation = _consultation;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The fields are filled on every appearance, not only once in the constructor.
            InitPage();
        }

        private async void InitPage()
        {
            gridAvatarCompleteConsultation.BindingContext = consultation.Doctor;
            slDoctorCompleteConsultation.BindingContext = consultation.Doctor;

            lblCompleteConsultationReason.Text = consultation.StatedReason;
            // The amount is followed by a fixed ".00", so 350 is shown as "ZAR 350.00".
            lblCost.Text = "ZAR " + consultation.Amount.ToString() + ".00";
            lblInvoice.Text = "Invoice: " + consultation.InvoiceID;
            // The completion time is stored in UTC and converted to the device's local time for
            // display.
            lblDT.Text = consultation.DtUtcCompleted.ToLocalTime().ToString();
        }

        private void ViewCertificate_OnClicked(object sender, EventArgs e)
        {
            CheckForScriptAndShow();
        }

        private async void CheckForScriptAndShow()
        {
            string url = "";

            // If several documents are scripts, the last one's URL is used.
            foreach (Document document in consultation.Documents)
            {
                if (document.Type == DocumentType.Script)
                {
                    url = document.Url;
                }
            }

            // With no script document the URL stays empty, so the button does nothing.
            if (url != "")
            {
                ShowImage(url);
            }
        }

        private async void ShowImage(string url)
        {
            await Navigation.PushPopupAsync(new ImageViewerPopup(url));
        }

        private void Close_OnClicked(object sender, EventArgs e)
        {
            Navigation.PopPopupAsync();
        }
    }
}
