/*
 * Fills the edit-profile form from either the signed-in user's primary profile or a chosen
 * sub-profile. OnAppearing loads the primary profile and decides whether the profile switcher is
 * shown. SwitchProfileToSubUser loads the fields from the shared _selectedSubProfile field, so
 * that field must be set before it is called. Both paths finish with UpdateName and
 * SwitchProfileImageTo, and both log exceptions instead of rethrowing them.
 */
using System;
using bridaNia.Api.Models;
using bridaNia.Helpers;
using Xamarin.Forms;

namespace bridaNia
{
    public partial class EditProfilePage : ContentPage
    {
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            InitPage();
            try
            {
                var user = UserMethods.GetCurrentUser();
                // Records which kind of profile the form is showing, in state shared with the rest
                // of the page.
                _profileType = ProfileType.Primary;
                entryRegistrationName.Text = user.Name;
                entryRegistrationSurname.Text = user.Surname;
                entryRegistrationEmail.Text = user.Email;
                // DateOfBirth is nullable; when it is missing the picker shows today's date.
                dobPicker.Date = user.DateOfBirth ?? DateTime.Today;
                genderPicker.SelectedItem = user.Gender;
                // The email is shown dimmed and disabled, so it cannot be edited from this page.
                entryRegistrationEmail.Opacity = 0.5;
                entryRegistrationEmail.IsEnabled = false;
                dobPicker.TextColor = Color.Black;
                genderPicker.TextColor = Color.Black;

                // The count adds one for the primary profile. With 0 sub-profiles the total is 1,
                // so the button is hidden and disabled. With 2 sub-profiles the total is 3, so it
                // is shown.
                if (user.SubProfiles.Count + 1 > 1)
                {
                    Button_SwitchProfile.Text = "Choose Profile";
                    Button_SwitchProfile.IsEnabled = true;
                    Button_SwitchProfile.Opacity = 1;
                }
                else
                {
                    Button_SwitchProfile.Text = "Switch Profiles";
                    Button_SwitchProfile.IsEnabled = false;
                    Button_SwitchProfile.Opacity = 0;
                }
                Label_PrimaryHeading.Text = "YOUR PRIMARY PROFILE";
                UpdateName();
               SwitchProfileImageTo(user.Avatar);
            }
            catch (Exception ex)
            {
                // Fields set before the failure keep their new values.
                Logger.Exception(ex, "EditProfilePage.OnAppearing");
            }
        }

        private async void SwitchProfileToSubUser(SubProfile subUser)
        {
            try
            {
                // The current user is read only for its email, which the sub-profile form also
                // shows.
                var user = UserMethods.GetCurrentUser();
                entryRegistrationName.Text = _selectedSubProfile.Name;
                entryRegistrationSurname.Text = _selectedSubProfile.Surname;
                entryRegistrationEmail.Text = user.Email;
                dobPicker.Date = _selectedSubProfile.DateOfBirth ?? DateTime.Today;
                genderPicker.SelectedItem = _selectedSubProfile.Gender;
                entryRegistrationEmail.Opacity = 1;
                dobPicker.TextColor = Color.Black;
                genderPicker.TextColor = Color.Black;
                // Keeps the switcher visible and enabled so another profile can be picked.
                Button_SwitchProfile.Text = "Choose Profile";
                Button_SwitchProfile.IsEnabled = true;
                Button_SwitchProfile.Opacity = 1;
                entryRegistrationEmail.Opacity = 0.5;
                entryRegistrationEmail.IsEnabled = false;
                UpdateName();
                SwitchProfileImageTo(_selectedSubProfile.Avatar);
            }
            catch (Exception ex)
            {
                Logger.Exception(ex, "EditProfilePage.SwitchProfileToSubUser");
            }
        }
    }
}
