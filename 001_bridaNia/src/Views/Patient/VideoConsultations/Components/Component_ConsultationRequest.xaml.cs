/*
 * Lets a patient choose a doctor for a video consultation from a carousel of the doctors they
 * follow, start a call, step back, cancel, or follow a new doctor by a six-character code. The
 * constructor stores the controller and consultation and then starts InitPage, which fetches the
 * current user's doctors, uppercases their names, sets status text and colour, binds them to the
 * carousel and sets the buttons from the first doctor's status. Moving the carousel writes the
 * shown doctor into the consultation and resets the buttons. Back and start-call set a progress
 * value, store the consultation in preferences and only then call ProgressConsultationStage. The
 * add-doctor overlay looks up the code, rejects doctors already followed, follows the new one and
 * reloads the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using bridaNia.Api.Models;
using bridaNia.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using User = bridaNia.Api.Models.User;
using ZXing;
using ZXing.Net.Mobile.Forms;

namespace bridaNia.Views.Patient.VideoConsultations.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Component_ConsultationRequest : ContentView
    {
        /// <summary>
        /// After the stored consultation's stage changes, this controller is told to move on
        /// through ProgressConsultationStage.
        /// </summary>
        private VideoConsultationController controller;
        private bridaNia.Api.Models.Consultation consultation;
        private string _previousProgress = "";

        public Component_ConsultationRequest(VideoConsultationController _controller, bridaNia.Api.Models.Consultation _consultation)
        {
            InitializeComponent();

            controller = _controller;
            consultation = _consultation;
            _previousProgress = _consultation.ConsultationProgress;

            // InitPage is async void, so the constructor returns before the doctor list has
            // loaded.
            InitPage();
        }

        public async void InitPage()
        {
            // Awaiting this short delay lets the rest of the loading run after construction has
            // finished.
            await Task.Delay(10);

            var currentUser = await UserMethods.GetCurrentUserAsync();

            var doctors = new List<bridaNia.Api.Models.Doctor>();
            doctors = await bridaNia.Services.ApiService.GetDoctorsForUser(currentUser.UUID);

            // Busy doctors get neither text nor colour here and keep whatever values the API model
            // holds.
            foreach (var doctor in doctors)
            {
                doctor.Name = doctor.Name.ToUpper();
                doctor.Surname = doctor.Surname.ToUpper();

                if (doctor.CurrentStatus == OnlineStatus.Offline)
                {
                    doctor.StatusText = "OFFLINE";
                    doctor.StatusColour = "#AB0000";
                }
                else if (doctor.CurrentStatus == OnlineStatus.Available)
                {
                    doctor.StatusText = "AVAILABLE NOW";
                    doctor.StatusColour = "#06A003";
                }
            }

            // Clearing the source before assigning makes the carousel let go of the old list
            // before it binds the new one.
            carouselView.ItemsSource = null;
            carouselView.ItemsSource = doctors;

            // With an empty list the button states are left as they were.
            if (doctors.FirstOrDefault() != null)
            {
                ConfigureOptionsForDoctor(doctors.First());
            }
        }

        private async void CancelConsultationButton_OnClicked(object sender, EventArgs e)
        {
            // Only a Yes answer removes the stored consultation and closes the modal page.
            if (await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig().UseYesNo().SetTitle("Confirm").SetMessage("Are you sure you wish to cancel this consultation?")))
            {
                Preferences.Remove("CurrentConsultation");
                Navigation.PopModalAsync();
            }
        }

        private async void BackButton_OnClicked(object sender, EventArgs e)
        {
            // The doctor is cleared and the stage reset, and the consultation is stored before the
            // controller is told to advance.
            consultation.Doctor = null;
            consultation.ConsultationProgress = "configure_consultation";
            await ConsultationMethods.StoreConsultationInPreferencesAsync(consultation);
            controller.ProgressConsultationStage();
        }
        
        private void ButtonContinue_OnClicked(object sender, EventArgs e)
        {
        }

        private async void ButtonAddDoctor_OnClicked(object sender, EventArgs e)
        {
            maskedCode.Text = "";
            gridAddDoctor.IsVisible = true;
            // The overlay is made visible and then grows to full size over 250 ms; closing it
            // leaves its scale at 0.
            gridAddDoctor.ScaleTo(1, 250, Easing.CubicOut);
        }

        private async void ImageButtonStartCall_OnClicked(object sender, EventArgs e)
        {
            // The doctor shown in the carousel becomes the consultation's doctor, and the stage
            // becomes "patient_call_init".
            var doctor = (bridaNia.Api.Models.Doctor) carouselView.CurrentItem;
            consultation.Doctor = doctor;
            consultation.ConsultationProgress = "patient_call_init";
            await ConsultationMethods.StoreConsultationInPreferencesAsync(consultation);
            controller.ProgressConsultationStage();
        }

        private void CarouselView_OnPositionChanged(object sender, PositionChangedEventArgs e)
        {
            var doctor = (bridaNia.Api.Models.Doctor) carouselView.CurrentItem;
            consultation.Doctor = doctor;
            ConfigureOptionsForDoctor(doctor);
        }

        /// <summary>
        /// Available enables both buttons, Busy enables only scheduling, and Offline dims both to
        /// 0.5; any other status leaves the buttons unchanged.
        /// </summary>
        private async void ConfigureOptionsForDoctor(Api.Models.Doctor doctor)
        {
            if (doctor.CurrentStatus == OnlineStatus.Available)
            {
                btnStart.IsEnabled = true;
                btnStart.Opacity = 1;
                btnSchedule.IsEnabled = true;
                btnSchedule.Opacity = 1;
            }
            else if (doctor.CurrentStatus == OnlineStatus.Busy)
            {
                btnStart.IsEnabled = false;
                btnStart.Opacity = 0.5;
                btnSchedule.IsEnabled = true;
                btnSchedule.Opacity = 1;
            }
            else if (doctor.CurrentStatus == OnlineStatus.Offline)
            {
                btnStart.IsEnabled = false;
                btnStart.Opacity = 0.5;
                btnSchedule.IsEnabled = false;
                btnSchedule.Opacity = 0.5;
            }
        }

        private void MaskedCode_OnFocused(object sender, FocusEventArgs e)
        {
            
        }

        private async void MaskedCode_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var newText = e.NewTextValue;

            // Lookup runs only when the text reaches exactly six characters, so typing "ABC123"
            // triggers it on the sixth character. Clearing the field to "" does nothing.
            if (newText.Length == 6)
            {
                maskedCode.Unfocus();
                FindAndAddDoctor(newText);
            }
        }

        /// <summary>
        /// Each result message is shown through the loading dialog for 3000 ms and then hidden; the
        /// early returns for an unknown or already followed doctor leave the overlay open.
        /// </summary>
        private async void FindAndAddDoctor(string refcode)
        {
            try
            {
                UserDialogs.Instance.ShowLoading("Searching", MaskType.Black);
                var doctor = await bridaNia.Services.ApiService.FindDoctorViaRefCode(refcode);

                if (doctor == null)
                {
                    UserDialogs.Instance.ShowLoading("Doctor not found, please check your code and try again", MaskType.Black);
                    await Task.Delay(3000);
                    UserDialogs.Instance.HideLoading();
                    return;
                }
                
                var currentUser = await UserMethods.GetCurrentUserAsync();

                var doctors = new List<bridaNia.Api.Models.Doctor>();
                doctors = await bridaNia.Services.ApiService.GetDoctorsForUser(currentUser.UUID);

                foreach (var _doctor in doctors)
                {
                    // A doctor counts as already followed when the UUID matches one in the user's
                    // current list.
                    if (_doctor.UUID == doctor.UUID)
                    {
                        UserDialogs.Instance.ShowLoading("You are already following this Doctor", MaskType.Black);
                        await Task.Delay(3000);
                        UserDialogs.Instance.HideLoading();
                        return;
                    }
                }
                
                UserDialogs.Instance.ShowLoading("Adding Doctor", MaskType.Black);

                // Following is requested with the reference code rather than the doctor's UUID;
                // any non-null reply counts as success.
                if (await bridaNia.Services.ApiService.FollowDoctor(currentUser.UUID, refcode) != null)
                {
                    //SUCCESS
                    UserDialogs.Instance.ShowLoading("Doctor added", MaskType.Black);
                    await Task.Delay(3000);
                    UserDialogs.Instance.HideLoading();
                    // InitPage is not awaited, so the overlay hides while the list is still
                    // reloading.
                    InitPage();
                    gridAddDoctor.IsVisible = false;
                }
                else
                {
                    UserDialogs.Instance.ShowLoading("Unable to add this Doctor", MaskType.Black);
                    await Task.Delay(3000);
                    UserDialogs.Instance.HideLoading();
                }
                
            }
            catch (Exception e)
            {
                // Any exception in the lookup, list fetch or follow shows the same failure message
                // as a null follow result.
                UserDialogs.Instance.ShowLoading("Unable to add this Doctor", MaskType.Black);
                await Task.Delay(3000);
                UserDialogs.Instance.HideLoading();
                
            }
        }

        private void CloseAddDoctor_OnClicked(object sender, EventArgs e)
        {
            // The shrink is not awaited and visibility is switched off at once, so the scale is
            // simply left at 0 for the next open.
            gridAddDoctor.ScaleTo(0, 250, Easing.CubicOut);
            gridAddDoctor.IsVisible = false;
            maskedCode.Text = "";
        }
    }
}
