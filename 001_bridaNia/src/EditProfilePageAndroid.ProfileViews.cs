/*
 * Fills the Android edit-profile form from either the signed-in user's primary profile or the
 * currently selected sub-profile. Both views then refresh the heading name through UpdateName and
 * the avatar through SwitchProfileImageTo. PersonalProfileView sets _profileType to Self.
 * SubProfileView reads _selectedSubProfile, so that field must be set before it is called. Each
 * method discards any exception, so a failure partway through leaves the later fields as they
 * were.
 */
#region

using System;
using System.Runtime.CompilerServices;
using bridaNia.Api.Models;
using bridaNia.Helpers;
using Plugin.Media;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

#endregion

namespace bridaNia
{
    public partial class EditProfilePageAndroid : ContentPage
    {
        public async void PersonalProfileView()
        {
            try
            {
                var currentUser = UserMethods.GetCurrentUser();
                
                // Marks the form as editing the signed-in user's own profile rather than a
                // sub-profile.
                _profileType = ProfileType.Self;
                
                entryRegistrationName.Text = currentUser.Name;
                entryRegistrationSurname.Text = currentUser.Surname;
                entryRegistrationEmail.Text = currentUser.Email;
                // DateOfBirth is cast to DateTime; if it holds no value the cast throws, and the
                // catch leaves the gender, email lock and button state unchanged.
                dobPicker.Date = (DateTime) currentUser.DateOfBirth;
                dobHint.Text = ((DateTime) currentUser.DateOfBirth).ToShortDateString();
                genderPicker.SelectedItem = currentUser.Gender;
                entryRegistrationEmail.Opacity = .5;
                // The email is shown dimmed and cannot be edited.
                entryRegistrationEmail.IsEnabled = false;
                
                dobHint.TextColor = Color.Black;
                genderPicker.TextColor = Color.Black;

                // Adding 1 counts the primary profile alongside its sub-profiles. For example, 2
                // sub-profiles gives 3 > 1, which enables the chooser; with 0 sub-profiles the
                // button is disabled and fully transparent.
                if (currentUser.SubProfiles.Count + 1 > 1)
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
                SwitchProfileImageTo(currentUser.Avatar);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Shows the selected sub-profile's name, birth date and gender, with the account owner's
        /// email. It does not change _profileType.
        /// </summary>
        public async void SubProfileView()
        {
            try
            {
                var currentUser = UserMethods.GetCurrentUser();

                entryRegistrationName.Text = _selectedSubProfile.Name;
                entryRegistrationSurname.Text = _selectedSubProfile.Surname;
                entryRegistrationEmail.Text = currentUser.Email;
                dobPicker.Date = (DateTime)_selectedSubProfile.DateOfBirth;
                dobHint.Text = ((DateTime)_selectedSubProfile.DateOfBirth).ToShortDateString();
                genderPicker.SelectedItem = _selectedSubProfile.Gender;
                entryRegistrationEmail.Opacity = 1;

                dobHint.TextColor = Color.Black;
                genderPicker.TextColor = Color.Black;

                // In this view the chooser is always shown and enabled, whatever the sub-profile
                // count.
                Button_SwitchProfile.Text = "Choose Profile";
                Button_SwitchProfile.IsEnabled = true;
                Button_SwitchProfile.Opacity = 1;

                entryRegistrationEmail.Opacity = .5;
                entryRegistrationEmail.IsEnabled = false;

                UpdateName();
                SwitchProfileImageTo(_selectedSubProfile.Avatar);
            }
            catch (Exception)
            {
            }
        }
        
        /// <summary>
        /// Wraps SwitchProfileImageTo so that any exception it throws is discarded.
        /// </summary>
        public async void ShowProfileImage(string image)
        {
            try
            {
                SwitchProfileImageTo(image);
            }
            catch (Exception)
            {
            }
        }
    }
}
