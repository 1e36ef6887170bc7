/*
 * A Xamarin.Forms view for a video consultation that lists the current user's doctors and lets the
 * patient pick one or cancel. The constructor keeps the controller and consultation, then starts
 * loading the list without waiting for it. Picking a doctor updates the shared consultation, saves
 * it to preferences and asks the controller to move to the next stage. A code-entry panel scales
 * in from the add button and scales out once six characters are typed.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Acr.UserDialogs;
using bridaNia.Api.Models;
using bridaNia.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bridaNia.Views.Patient.VideoConsultations.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Component_AddOrSelectDoctor : ContentView
    {
        private VideoConsultationController controller;
        private Consultation consultation;
        string _previousProgress = "";

        public Component_AddOrSelectDoctor(VideoConsultationController _controller, Consultation _consultation)
        {
            this.InitializeComponent();
            controller = _controller;
            consultation = _consultation;
            _previousProgress = _consultation.ConsultationProgress;
            InitPage();
        }


        public async void InitPage()
        {
            // InitPage is async void and is called from the constructor, so the constructor
            // returns at once and the list is filled after this short delay.
            await Task.Delay(10);
            InitProfiles();
        }

        public async void InitProfiles()
        {
            var user = await UserMethods.GetCurrentUserAsync();
            foreach (var doctor in user.Doctors)
            {
                // Names are uppercased in place on the doctor objects before they are bound for
                // display.
                doctor.Name = doctor.Name.ToUpper();
                doctor.Surname = doctor.Surname.ToUpper();
            }

            // Clearing ItemsSource first makes the list rebind even when the same collection is
            // assigned again.
            lvProfiles.ItemsSource = null;
            lvProfiles.ItemsSource = user.Doctors;
        }

        private void MaskedCode_OnFocused(object sender, FocusEventArgs e)
        {

        }

        private async void MaskedCode_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (maskedCode.Text.Length == 6)
            {
                maskedCode.Unfocus();
                await slMaskedCode.ScaleTo(0, 500, Easing.CubicOut);
                slMaskedCode.IsVisible = false;
            }
        }

        private void LvProfiles_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (lvProfiles.SelectedItem == null)
                return;

            Doctor doctor = (Doctor)lvProfiles.SelectedItem;
            // Resetting the selection lets the same doctor be tapped again, and the null check
            // above ignores the event this reset raises.
            lvProfiles.SelectedItem = null;
            SelectDoctorForConsultation(doctor);
        }

        private async void SelectDoctorForConsultation(Doctor doctor)
        {
            consultation.Doctor = doctor;
            // The progress value is set before saving, so the stored consultation records the
            // choice, and the controller advances only after the save completes.
            consultation.ConsultationProgress = "doctor_selected";
            await ConsultationMethods.StoreConsultationInPreferencesAsync(consultation);
            controller.ProgressConsultationStage(false);
        }

        private async void CancelConsultationButton_OnClicked(object sender, EventArgs e)
        {
            var result = await UserDialogs.Instance.ConfirmAsync(
                new ConfirmConfig()
                .UseYesNo()
                .SetTitle("Confirm")
                .SetMessage("Are you sure you wish to cancel this consultation?"));
            if (result == true)
            {
                // Removes the saved consultation before the modal is closed, and the pop is not
                // awaited.
                Preferences.Remove("CurrentConsultation");
                _ = Navigation.PopModalAsync();
            }

        }

        private async void ButtonAddDoctor_OnClicked(object sender, EventArgs e)
        {
            slMaskedCode.IsVisible = false;
            // Starting from scale 0 makes the panel grow to full size over 500 ms.
            slMaskedCode.Scale = 0;
            slMaskedCode.IsVisible = true;
            await slMaskedCode.ScaleTo(1, 500, Easing.CubicOut);
            slMaskedCode.IsVisible = true;
        }
    }
}
