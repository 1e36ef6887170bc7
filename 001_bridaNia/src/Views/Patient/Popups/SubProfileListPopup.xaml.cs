/*
 * Shows a popup listing the current user's main profile first, then their sub-profiles, and
 * reports which one is chosen. InitPage builds the list once, when the popup is constructed.
 * Selecting a row sends that profile through MessagingCenter under "PROFILE_SELECTED", clears the
 * selection and closes the popup.
 */
using System;
using System.Collections.Generic;
using bridaNia.Api.Models;
using bridaNia.Helpers;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bridaNia.Views.Patient.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubProfileListPopup
	{
        public SubProfileListPopup()
        {
            InitializeComponent ();
            InitPage();
        }

        private async void InitPage()
        {
            var user = UserMethods.GetCurrentUser();

            var profileList = new List<SubProfile>();

            // The main profile is copied into a SubProfile so both kinds share one item type in
            // the list, told apart by ProfileType.
            var mainProfile = new SubProfile()
            {
                ProfileType = ProfileType.MainProfile,
                Name = user.Name,
                Surname = user.Surname,
                Gender = user.Gender,
                DateOfBirth = user.DateOfBirth,
                Avatar = user.Avatar,
                UUID = user.UUID,
                PassportNumber = user.PassportNumber
            };

            profileList.Add(mainProfile);

            foreach (var subProfile in user.SubProfiles)
            {
                // This tags the user's own sub-profile objects in place rather than copies of
                // them.
                subProfile.ProfileType = ProfileType.SubProfile;
                profileList.Add(subProfile);
            }

            lvProfiles.ItemsSource = profileList;
        }

        async void Close_OnClicked(object sender, EventArgs e)
        {
            await Navigation.PopPopupAsync(true);
        }

        void LvProfiles_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Setting SelectedItem to null below raises this handler again; this return ignores
            // that second call.
            if (lvProfiles.SelectedItem == null)
            {
                return;
            }

            var profile = (SubProfile) lvProfiles.SelectedItem;

            MessagingCenter.Send(this, "PROFILE_SELECTED", profile);
            lvProfiles.SelectedItem = null;
            Navigation.PopPopupAsync(true);
        }
    }
}
