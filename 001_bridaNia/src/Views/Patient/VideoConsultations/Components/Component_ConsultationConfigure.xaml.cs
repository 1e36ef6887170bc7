/*
 * Drives the step of a video consultation where the patient picks a reason. It preselects any
 * saved reason, then offers cancel, back or continue. Back clears the doctor and sets progress to
 * "init". Continue needs a selected reason and sets progress to "request_consultation". Both save
 * the consultation to preferences before calling the controller's ProgressConsultationStage.
 * Cancel deletes the stored consultation after a yes/no prompt and closes the modal page.
 */
using System;
using System.Threading.Tasks;
using bridaNia.Api.Models;
using bridaNia.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bridaNia.Views.Patient.VideoConsultations.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Component_ConsultationConfigure : ContentView
    {
        private VideoConsultationController controller;
        private Consultation consultation;
        private string _previousProgress = "";
        
        public Component_ConsultationConfigure(VideoConsultationController _controller, Consultation _consultation)
        {
            InitializeComponent();
            controller = _controller;
            consultation = _consultation;
            _previousProgress = _consultation.ConsultationProgress;

            InitPage();
        }

        public async void InitPage()
        {
            // The await makes the selection run after the constructor has returned, because
            // InitPage is async void and not awaited.
            await Task.Delay(10);
            // Only an empty string skips this, so a null reason still sets SelectedItem to null.
            if (consultation.StatedReason != "")
            {
                reasonPicker.SelectedItem = consultation.StatedReason;
            }
        }

        private async void CancelConsultationButton_OnClicked(object sender, EventArgs e)
        {
	        if (await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync(new Acr.UserDialogs.ConfirmConfig().UseYesNo().SetTitle("Confirm").SetMessage("Are you sure you wish to cancel this consultation?")))
	        {
		        // Cancel Consultation
		        Preferences.Remove("CurrentConsultation");
		        await Navigation.PopModalAsync();
	        }
        }

        private async void BackButton_OnClicked(object sender, EventArgs e)
        {
	        consultation.Doctor = null;
	        consultation.ConsultationProgress = "init";
	        await ConsultationMethods.StoreConsultationInPreferencesAsync(consultation);

	        controller.ProgressConsultationStage();
        }

        private async void ButtonContinue_OnClicked(object sender, EventArgs e)
        {
	        // SelectedIndex is -1 when nothing is chosen. The message is shown through opacity, so
	        // the layout does not shift.
	        if (reasonPicker.SelectedIndex < 0)
	        {
		        slValidation.Opacity = 1;
	        }
	        else
	        {
		        slValidation.Opacity = 0;
		        consultation.StatedReason = reasonPicker.SelectedItem.ToString();
		        consultation.ConsultationProgress = "request_consultation";
		        await ConsultationMethods.StoreConsultationInPreferencesAsync(consultation);
		        
		        controller.ProgressConsultationStage();
	        }
        }

        private void ReasonPicker_OnSelectedIndexChanged(object sender, EventArgs e)
        {
	        // Hides the validation message as soon as the patient picks a reason.
	        slValidation.Opacity = 0;
        }
    }
}
