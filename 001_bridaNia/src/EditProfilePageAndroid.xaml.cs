/*
 * Edits the signed-in user's main profile and their family sub-profiles on a single form. The form
 * is filled from the cached or fetched user and saved through the API service. The fields
 * _profileType, _isNewProfile and _selectedSubProfile record which profile the form is showing.
 * Popup messages and the add and cancel buttons change these fields and reload the form. Saving
 * chooses AttemptProfileUpdate, CreateSubUser or UpdateSubUser from them, writes the result into
 * the "CurrentUser" JSON in Preferences, and then pops the page.
 */
#pragma warning disable CS0108 // Member hides inherited member; missing new keyword
namespace bridaNia
{
    using System;
    using System.Threading.Tasks;
    using bridaNia.Api.Models;
    using bridaNia.Helpers;
    using bridaNia.Services;
    using bridaNia.Views.Patient.Popups;
    using Newtonsoft.Json;
    using Rg.Plugins.Popup.Extensions;
    using Syncfusion.XForms.Pickers;
    using Xamarin.CommunityToolkit.UI.Views;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public partial class EditProfilePageAndroid : ContentPage
    {
        /// <summary>
        /// Chooses the save path in SaveChanges_Button_OnClicked: MAIN updates the account, and
        /// anything else saves a sub-profile. InitPage sets it to MAIN, while StartNewProfile and a
        /// sub-profile selection set it to SUB.
        /// </summary>
        ProfileType _profileType;
        /// <summary>
        /// Set only by the PROFILE_SELECTED message: null for the main profile, otherwise the
        /// chosen entry. InitPageForSelectedSubProfile and UpdateSubUser read its UUID.
        /// </summary>
        SubProfile _selectedSubProfile;
        /// <summary>
        /// Starts true, becomes false whenever a profile is picked from the list, and is set back
        /// to true by StartNewProfile. With a SUB profile it decides between CreateSubUser and
        /// UpdateSubUser.
        /// </summary>
        bool _isNewProfile = true;

        public EditProfilePageAndroid()
        {
            // InitializeComponent must run first, because every call after it touches controls
            // declared in the XAML (dobHint, ScrollViewDetails and others).
            InitializeComponent();
            InitGR();
            SubscribeMC();

            SetDisplayHeight();




        }

        /// <summary>
        /// Runs each time the page becomes visible. The form is refilled from the main user, and
        /// InitPage resets _profileType to MAIN once its awaits finish.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            InitPage();
        }

        private async void SubscribeMC()
        {
            // The image popup sends this after the main avatar changes, so the whole form is
            // reloaded to pick up the new avatar URL.
            MessagingCenter.Subscribe<SetProfileImagePopup>(this, "AvatarUpdatedInitProfilePage", (sender) =>
            {
                InitPage();
            });

            MessagingCenter.Subscribe<SetProfileImagePopup, string>(this, "SubUserProfileImageUpdated", async (sender, arg) =>
            {
                // Fetches the current user again and shows the avatar of the sub-profile whose
                // UUID matches the message argument. If no UUID matches, the displayed image is
                // left as it was.
                var response = await UserMethods.GetCurrentUserAsync();



                foreach (var item in response.SubProfiles)
                {

                    if (item.UUID == arg)
                    {
                        SwitchProfileImageTo(item.Avatar);
                    }
                }


            });

            // The sub-profile list popup sends the chosen profile here.
            MessagingCenter.Subscribe<SubProfileListPopup, SubProfile>(this, "PROFILE_SELECTED", async (sender, arg) =>
            {
                if (arg.ProfileType == ProfileType.MAIN)
                {
                    // InitPage is not awaited, so the flags and headings below are set before the
                    // reload finishes.
                    InitPage();
                    _isNewProfile = false;
                    _profileType = ProfileType.MAIN;
                    _selectedSubProfile = null;
                    Label_PrimaryHeading.Text = "YOUR PRIMARY PROFILE";
                    Label_SecondaryHeading.Text = "Add additional family profiles for minors.  Test results and status will be sent to your device and grouped under your profile.";
                }
                else
                {
                    _isNewProfile = false;
                    _profileType = ProfileType.SUB;
                    // The selection must be stored before InitPageForSelectedSubProfile runs,
                    // because that method fetches the user by _selectedSubProfile.UUID.
                    _selectedSubProfile = arg;
                    InitPageForSelectedSubProfile();
                    Label_PrimaryHeading.Text = "SUB-PROFILE";
                    Label_SecondaryHeading.Text = "All test results and status for sub-profiles will be sent to this device and grouped under the main profile.";
                }
            });
        }


        async void InitPage()
        {
          

                // When no login is found the method returns early, and the form keeps whatever it
                // already showed.
                var isLoggedIn = await AuthenticationMethods.CheckLogin();

                if (!isLoggedIn)
                {
                    return;
                }
                var currentUser = await UserMethods.GetCurrentUserAsync();



                // A null or malformed avatar URL falls back to the initials avatar.
                try
                {
                    SwitchProfileImageTo(Uri.TryCreate(currentUser.Avatar, UriKind.Absolute, out _) ? currentUser.Avatar : "default");
                }
                catch (Exception)
                {
                    SwitchProfileImageTo("default");
                }



                // Maps the stored gender string to the picker rows 0–3. Any other value, including
                // null, leaves the picker on its previous selection.
                switch (currentUser.Gender)
                {
                    case "Male":
                        genderPicker.SelectedIndex = 0;
                        break;
                    case "Female":
                        genderPicker.SelectedIndex = 1;
                        break;
                    case "Transgender":
                        genderPicker.SelectedIndex = 2;
                        break;
                    case "NonConfirming":
                        genderPicker.SelectedIndex = 3;
                        break;
                }

                genderPicker.TextColor = Color.Black;
                // The main account's email is shown dimmed and cannot be edited here, unlike a
                // sub-profile's email.
                entryRegistrationEmail.IsEnabled = false;
                entryRegistrationEmail.Opacity = 0.7;
                // The hint first takes the DOB saved under the "UserDOB" preference. It is
                // replaced just below when the user record carries a date.
                dobHint.Text = Preferences.Get("UserDOB", "");

                entryRegistrationEmail.Text = currentUser.Email;
                entryRegistrationName.Text = currentUser.Name;
                entryRegistrationSurname.Text = currentUser.Surname;
                UpdateName();
                try
                {
                    // If DateOfBirth is null the cast throws, the catch only logs, and the hint
                    // keeps the preference value.
                    dobPicker.Date = (DateTime)currentUser.DateOfBirth;

                    dobHint.Text = ((DateTime)currentUser.DateOfBirth).ToShortDateString();
                    dobHint.TextColor = Xamarin.Forms.Color.Black;


                }
                catch (Exception)
                {
                    Logger.DebugMsg("couldnt setup date hones ");
                }


                _profileType = ProfileType.MAIN;
                

        }

       


        private async void SetDisplayHeight()
        {
            var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;

            // Converts pixels to device-independent units. For example, a 2400 px tall screen at
            // density 3.0 gives 800, so the scroll view is asked for 800 − 310 = 490.
            var screenHeight = mainDisplayInfo.Height / mainDisplayInfo.Density;

            Logger.DebugMsg("ScreenHeight:" + screenHeight.ToString());

            ScrollViewDetails.HeightRequest = screenHeight - 310;
        }
        async void InitPageForSelectedSubProfile()
        {
            var isLoggedIn = await AuthenticationMethods.CheckLogin();

            if (!isLoggedIn)
            {
                return;
            }
            try
            {
                // Fetches the full sub-profile record from the API rather than using the summary
                // in _selectedSubProfile. Any failure in this block, network or otherwise, ends in
                // the "Error fetching this profile" alert.
                var subUser = await ApiService.GetUser(_selectedSubProfile.UUID);



                SwitchProfileImageTo(subUser.Avatar);



                switch (subUser.Gender)
                {
                    case "Male":
                        genderPicker.SelectedIndex = 0;
                        break;
                    case "Female":
                        genderPicker.SelectedIndex = 1;
                        break;
                    case "Transgender":
                        genderPicker.SelectedIndex = 2;
                        break;
                    case "NonConfirming":
                        genderPicker.SelectedIndex = 3;
                        break;
                }

                genderPicker.TextColor = Color.Black;
                // Unlike the main profile, a sub-profile's email can be edited.
                entryRegistrationEmail.IsEnabled = true;
                entryRegistrationEmail.Opacity = 1;
                dobHint.Text = subUser.DateOfBirth.ToString();

                entryRegistrationEmail.Text = subUser.Email;
                entryRegistrationName.Text = subUser.Name;
                entryRegistrationSurname.Text = subUser.Surname;
                UpdateName();
                try
                {
                    // A null date shows the grey placeholder text instead of leaving the picker
                    // unchanged.
                    if (subUser.DateOfBirth != null)
                    {
                        dobPicker.Date = (DateTime)subUser.DateOfBirth;

                        dobHint.Text = ((DateTime)subUser.DateOfBirth).ToShortDateString();
                        dobHint.TextColor = Xamarin.Forms.Color.Black;
                    }
                    else
                    { dobHint.Text = "Set Date of Birth*"; dobHint.TextColor = Xamarin.Forms.Color.Gray; }


                }
                catch (Exception)
                {
                    Logger.DebugMsg("couldnt setup date hones ");
                }
            }
            catch (Exception)
            {
                await DisplayAlert("Error", "Error fetching this profile ", "Ok");
            }



        }





        private async void InitGR()
        {





            var ScanPhotoGR = new TapGestureRecognizer();
            ScanPhotoGR.Tapped += (object sender, EventArgs e) =>
            {
                bool isLegitSubUser = true;
                string SelectedUUID = "";

                if (_profileType == ProfileType.SUB)
                {
                    isLegitSubUser = false;

                    try
                    {
                        SelectedUUID = _selectedSubProfile.UUID;
                    }
                    catch (Exception)
                    {
                        SelectedUUID = "54321";
                    }

                    foreach (var subProfile in UserMethods.GetCurrentUser().SubProfiles)
                    {
                        if (subProfile.UUID == SelectedUUID)
                        {
                            isLegitSubUser = true;
                        }
                    }


                }


                if (isLegitSubUser)
                    Navigation.PushPopupAsync(new SetProfileImagePopup(true, SelectedUUID));
            };

            // Tapping the DOB hint label opens the date picker. The picker's OK handler then
            // writes the chosen date back into the hint.
            var openDobPickerGR = new TapGestureRecognizer();
            openDobPickerGR.Tapped += (object sender, EventArgs e) =>
            {
                dobPicker.IsOpen = true;
            };

            dobHint.GestureRecognizers.Add(openDobPickerGR);

        }

        void OnDateSelected(object sender, Xamarin.Forms.DateChangedEventArgs e)
        {
            // Fires when the Xamarin date changes and hides the hint label and its underline.
            dobHint.IsVisible = false;
            dobLine.IsVisible = false;
        }

        void GenderPicker_OnSelectedIndexChanged(object sender, EventArgs e)
        {
            // The picker's title shows the chosen gender text.
            genderPicker.Title = (((Picker)sender).SelectedItem).ToString();

        }

        void GenderPicker_OnFocused(object sender, FocusEventArgs e)
        {
            genderPicker.Title = "Male";
        }

        async void SaveChanges_Button_OnClicked(object sender, EventArgs e)
        {
            // MAIN goes straight to AttemptProfileUpdate. For a sub-profile, _isNewProfile picks
            // between create and update.
            if (_profileType == ProfileType.MAIN)
            {
                await AttemptProfileUpdate();
            }
            else
            {
                try
                {
                    if (_isNewProfile)
                    {
                        // The sub-profile save is awaited so a failure is reported here.
                        await CreateSubUser();
                    }
                    else
                    {
                        await UpdateSubUser();
                    }
                }
                catch (Exception)
                {
                    // Any exception other than the ApiException handled inside the save methods
                    // lands here. The busy indicator is cleared before the alert.
                    busyindicator.IsBusy = false;
                    await DisplayAlert("Error", "Error saving this profile", "Ok");
                }

            }
        }

        async Task<bool> UpdateSubUser()
        {
            busyindicator.Title = "Updating Sub-Profile";
            busyindicator.IsBusy = true;

            // Starts from the server's copy of the sub-profile, so fields the form does not show
            // are sent back unchanged. Only email, name, surname, DOB and gender are overwritten.
            var toBeSavedUser = await ApiService.GetUser(_selectedSubProfile.UUID);
            toBeSavedUser.ProfileType = ProfileType.SUB;
            // Email is lower-cased before saving. Like the name fields, it assumes the entry's
            // Text is not null.
            toBeSavedUser.Email = entryRegistrationEmail.Text.ToLower();
            toBeSavedUser.Name = entryRegistrationName.Text;
            toBeSavedUser.Surname = entryRegistrationSurname.Text;

            toBeSavedUser.DateOfBirth = new DateTime(dobPicker.Date.Year, dobPicker.Date.Month, dobPicker.Date.Day, 11, 59, 59);
            // This assumes a gender is selected. A null SelectedItem throws here, and the caller's
            // catch turns that into the error alert.
            toBeSavedUser.Gender = (genderPicker.SelectedItem).ToString();



            try
            {
                var UpdatedUser = await ApiService.UpdateUser(toBeSavedUser);

                var currentUserData = UserMethods.GetCurrentUser();

                // Replaces the cached entry for this UUID: every existing entry with that UUID is
                // removed, then a SubProfile rebuilt from the server response is appended. The
                // sub-profile therefore moves to the end of the list.
                currentUserData.SubProfiles.RemoveAll(x => x.UUID == UpdatedUser.UUID);




                var subProfile = new SubProfile();

                subProfile.Name = UpdatedUser.Name;
                subProfile.Surname = UpdatedUser.Surname;
                subProfile.Gender = UpdatedUser.Gender;
                subProfile.DateOfBirth = UpdatedUser.DateOfBirth;
                subProfile.DtUtcRegistered = UpdatedUser.DtUtcRegistered;
                subProfile.DtUtcLastUpdated = UpdatedUser.DtUtcLastUpdated;
                subProfile.Avatar = UpdatedUser.Avatar;
                subProfile.UUID = UpdatedUser.UUID;

                currentUserData.SubProfiles.Add(subProfile);

                // Writes the whole cached user back as JSON under "CurrentUser". The next
                // GetCurrentUser call will then see the edited sub-profile.
                Preferences.Set("CurrentUser", JsonConvert.SerializeObject(currentUserData));

                if (_isNewProfile)
                {
                    busyindicator.Title = "Sub-Profile Created";
                }
                else
                {
                    busyindicator.Title = "Sub-Profile Updated";
                }

                // Leaves the success title on screen for one second before the page is popped.
                await Task.Delay(1000);

                busyindicator.IsBusy = false;

                Navigation.PopAsync();
            }
            catch (Refit.ApiException e)
            {
                // On an API error the response body is shown as the busy-indicator title for two
                // seconds, and the method returns false without leaving the page.
                var statusString = e.StatusCode;
                var responseMessage = e.Content;
                busyindicator.Title = responseMessage;


                await Task.Delay(2000);
                busyindicator.IsBusy = false;
                return false;
            }


            return true;


        }


        async Task<bool> CreateSubUser()
        {
            busyindicator.Title = "Registering New Sub-Profile";
            busyindicator.IsBusy = true;

            // A new record is built from the form alone. ParentUUID ties it to the signed-in user,
            // whose UUID comes from UserMethods.
            var toBeSavedUser = new User();
            toBeSavedUser.ProfileType = ProfileType.SUB;
            toBeSavedUser.ParentUUID = UserMethods.GetUserUUID();
            // StartNewProfile does not clear the email entry, so the text it still shows is what
            // gets registered.
            toBeSavedUser.Email = entryRegistrationEmail.Text.ToLower();
            toBeSavedUser.Name = entryRegistrationName.Text;
            toBeSavedUser.Surname = entryRegistrationSurname.Text;
            // Only the picked calendar day is kept, and the time is set to 11:59:59 (before noon),
            // as UpdateSubUser does.
            DateTime dateOfBirth = new DateTime(dobPicker.Date.Year, dobPicker.Date.Month, dobPicker.Date.Day, 11, 59, 59);
            toBeSavedUser.DateOfBirth = dateOfBirth;
            toBeSavedUser.Gender = (genderPicker.SelectedItem).ToString();


            try
            {
                var UpdatedUser = await ApiService.RegisterUser(toBeSavedUser);

                // Adds the registered profile to the cached user and saves it again as
                // "CurrentUser" JSON, so the list popup can offer it straight away.
                var currentUserData = UserMethods.GetCurrentUser();






                var subProfile = new SubProfile();

                subProfile.Name = UpdatedUser.Name;
                subProfile.Surname = UpdatedUser.Surname;
                subProfile.Gender = UpdatedUser.Gender;
                subProfile.DateOfBirth = UpdatedUser.DateOfBirth;
                subProfile.DtUtcRegistered = UpdatedUser.DtUtcRegistered;
                subProfile.DtUtcLastUpdated = UpdatedUser.DtUtcLastUpdated;
                subProfile.Avatar = UpdatedUser.Avatar;
                subProfile.UUID = UpdatedUser.UUID;

                currentUserData.SubProfiles.Add(subProfile);

                Preferences.Set("CurrentUser", JsonConvert.SerializeObject(currentUserData));

                busyindicator.Title = "Sub-Profile Created";

                await Task.Delay(1000);

                busyindicator.IsBusy = false;

                Navigation.PopAsync();
            }
            catch (Refit.ApiException e)
            {
                var statusString = e.StatusCode;
                var responseMessage = e.Content;
                busyindicator.Title = responseMessage;


                await Task.Delay(2000);
                busyindicator.IsBusy = false;
                return false;
            }


            return true;


        }




        async Task<bool> AttemptProfileUpdate()
        {
            busyindicator.Title = "Registering New Account";
            busyindicator.IsBusy = true;

            var toBeSavedUser = new User();
            // The update is keyed by the signed-in user's UUID. The record is built only from the
            // form, so fields absent from the form are sent with their default values.
            toBeSavedUser.UUID = UserMethods.GetUserUUID();
            toBeSavedUser.Email = entryRegistrationEmail.Text.ToLower();
            toBeSavedUser.Name = entryRegistrationName.Text;
            toBeSavedUser.Surname = entryRegistrationSurname.Text;
            DateTime dateOfBirth = new DateTime(dobPicker.Date.Year, dobPicker.Date.Month, dobPicker.Date.Day, 11, 59, 59);
            toBeSavedUser.DateOfBirth = dateOfBirth;
            // Unlike the sub-profile paths, a missing gender selection is sent as null here rather
            // than throwing.
            toBeSavedUser.Gender = genderPicker.SelectedItem?.ToString();


            try
            {
                busyindicator.Title = "Updating your Profile";

                User UpdatedUser = await ApiService.UpdateUser(toBeSavedUser);
                // Before the returned user is cached in Preferences, its AccessToken and
                // RefreshToken are blanked, so those two values are not kept in "CurrentUser".
                UpdatedUser.AccessToken = "";
                UpdatedUser.RefreshToken = "";
                var serializedUser = JsonConvert.SerializeObject(UpdatedUser);

                Preferences.Set("CurrentUser", serializedUser);
                Preferences.Set("CurrentUserUUID", UpdatedUser.UUID);
                busyindicator.Title = "Profile Updated";

                // Lets any MessagingCenter subscriber to "UserProfileUpdated" refresh after the
                // main profile changes.
                MessagingCenter.Send<EditProfilePageAndroid>(this, "UserProfileUpdated");

                await Task.Delay(1000);

                busyindicator.IsBusy = false;

                Navigation.PopAsync();
            }
            catch (Refit.ApiException e)
            {
                var statusString = e.StatusCode;
                var responseMessage = e.Content;
                busyindicator.Title = responseMessage;


                await Task.Delay(2000);
                busyindicator.IsBusy = false;
                return false;
            }






            return true;


        }


        async void SwitchProfileImageTo(string imageURL)
        {

            // The initials on both avatar variants always come from the main user's name and
            // surname, even when a sub-profile's image is shown. Each needs at least one
            // character, or Substring throws.
            var currentUser = await UserMethods.GetCurrentUserAsync();

            // "default" anywhere in the text (case-insensitive) or an empty string selects the
            // bundled defaultavatar.png. Any other value must parse as an absolute URI.
            if (imageURL.ToLower().Contains("default") || imageURL == "")
            {
                AvatarView avatarView = new AvatarView
                {
#pragma warning disable CS0612 // Type or member is obsolete
                    Text = (currentUser.Name).Substring(0, 1).ToUpper() + (currentUser.Surname).Substring(0, 1).ToUpper(),
#pragma warning restore CS0612 // Type or member is obsolete
                    Color = Color.FromHex("#1b63a2"),
                    TextColor = Color.White,
                    HorizontalOptions = LayoutOptions.Center,
                    Size = 98,
                    BorderColor = Color.Black,
                    Source = "defaultavatar.png"
                };

                avatarView.Opacity = 0.1;



                // Only one avatar is kept in the grid, because the previous one is removed before
                // the new view is added.
                GridAvatar.Children.Clear();
                GridAvatar.Children.Add(avatarView);

                avatarView.Opacity = 1;


            }
            else
            {
                // Caching is turned off, so an image re-uploaded to the same URL is downloaded
                // again rather than taken from the cache.
                var imageSource = new UriImageSource
                {
                    Uri = new Uri(imageURL),
                    CachingEnabled = false,
                    CacheValidity = new TimeSpan(0, 0, 0, 1)
                };


                AvatarView avatarView = new AvatarView
                {
#pragma warning disable CS0612 // Type or member is obsolete
                    Text = (currentUser.Name).Substring(0, 1).ToUpper() + (currentUser.Surname).Substring(0, 1).ToUpper(),
#pragma warning restore CS0612 // Type or member is obsolete
                    TextColor = Color.White,
                    Color = Color.FromHex("#1b63a2"),
                    HorizontalOptions = LayoutOptions.Center,
                    Size = 98,
                    BorderColor = Color.Black,
                    Source = imageSource
                };

                avatarView.Opacity = 0.1;



                GridAvatar.Children.Clear();
                GridAvatar.Children.Add(avatarView);

                avatarView.Opacity = 1;

            }


        }

        void DobPicker_OnFocused(object sender, FocusEventArgs e)
        {
        }

        void DobPicker_OnOkButtonClicked(object sender, Syncfusion.XForms.Pickers.DateChangedEventArgs e)
        {
            // Only the OK button copies the picked date into the hint; Cancel just closes the
            // picker.
            dobHint.Text = dobPicker.Date.ToShortDateString();
            dobHint.TextColor = Xamarin.Forms.Color.Black;
            dobPicker.IsOpen = false;
        }

        void DobPicker_OnCancelButtonClicked(object sender, Syncfusion.XForms.Pickers.DateChangedEventArgs e)
        {
            dobPicker.IsOpen = false;
        }

        void DobPicker_OnDateSelected(object sender, Syncfusion.XForms.Pickers.DateChangedEventArgs e)
        {
        }

        private void Button_SwitchProfile_OnClicked(object sender, EventArgs e)
        {
            // The popup reports the chosen profile back through the PROFILE_SELECTED message
            // handled in SubscribeMC.
            Navigation.PushPopupAsync(new SubProfileListPopup());
        }

        async void Button_AddNewProfile_OnClicked(object sender, EventArgs e)
        {
            DisplayEmptyProfile();
        }

        void Button_CancelAddProfile_OnClicked(object sender, EventArgs e)
        {
            DisplayMainProfile();
        }


        /// <summary>
        /// Shrinks the details grid, reloads the main profile, restores the buttons and headings,
        /// and grows the grid again. The reload runs while the grid is scaled to zero.
        /// </summary>
        async void DisplayMainProfile()
        {

            Button_CancelAddProfile.IsVisible = false;



            await gridProfileDetails.ScaleTo(0, 300, Easing.CubicOut);

            await Task.Delay(100);

            // InitPage is not awaited, so its fields may still be filling in while the grid scales
            // back up.
            InitPage();



            Button_AddProfile.IsVisible = true;
            Button_SwitchProfile.IsVisible = true;

            Button_SaveChanges.Text = "SAVE CHANGES";
            Label_PrimaryHeading.Text = "YOUR PRIMARY PROFILE";
            Label_SecondaryHeading.Text = "You may add additional family profiles for minors. Test results and status will be sent to your device and grouped under your profile.";




            await gridProfileDetails.ScaleTo(1, 300, Easing.CubicOut);
        }

        /// <summary>
        /// Reverse of DisplayMainProfile: hides the add and switch buttons and shows a blank
        /// sub-profile form while the grid is collapsed.
        /// </summary>
        async void DisplayEmptyProfile()
        {


            Button_AddProfile.IsVisible = false;
            Button_SwitchProfile.IsVisible = false;


            await gridProfileDetails.ScaleTo(0, 300, Easing.CubicOut);

            await Task.Delay(100);

            StartNewProfile();

            UpdateName();
            // After StartNewProfile the name fields are empty, so UpdateName shows "NEW PROFILE",
            // and the avatar shows the default image.
            SwitchProfileImageTo("default");




            Button_CancelAddProfile.IsVisible = true;
            Button_SaveChanges.Text = "ADD SUB-PROFILE";
            Label_PrimaryHeading.Text = "ADDING SUB-PROFILE";
            Label_SecondaryHeading.Text = "Please ensure that the details for the sub-profile are correct. All test results will be delivered to your device.";



            await gridProfileDetails.ScaleTo(1, 300, Easing.CubicOut);

        }


        /// <summary>
        /// Prepares the form for a new sub-profile. It sets _profileType to SUB and _isNewProfile
        /// to true, so the next save goes to CreateSubUser. Gender and DOB keep their previous
        /// values.
        /// </summary>
        async void StartNewProfile()
        {

            genderPicker.TextColor = Color.Black;
            entryRegistrationEmail.IsEnabled = false;



            entryRegistrationName.Text = "";
            entryRegistrationSurname.Text = "";
            entryRegistrationEmail.Opacity = 0.5;


            _profileType = ProfileType.SUB;
            _isNewProfile = true;



        }

        async void UpdateName()
        {
            // An empty first name shows "NEW PROFILE". Otherwise the name and surname are
            // upper-cased and joined with a space.
            if (entryRegistrationName.Text != "")
            {
                lblName.Text = entryRegistrationName.Text.ToUpper() + " " + entryRegistrationSurname.Text.ToUpper();

            }
            else
                lblName.Text = "NEW PROFILE";
        }

        void ButtonSetProfileImage_OnClicked(object sender, EventArgs e)
        {
            bool isLegitSubUser = true;
            string SelectedUUID = "";

            // For a sub-profile the popup opens only if the selected UUID exists in the cached
            // user's SubProfiles. For the main profile no check is made.
            if (_profileType == ProfileType.SUB)
            {
                isLegitSubUser = false;

                try
                {
                    SelectedUUID = _selectedSubProfile.UUID;
                }
                catch (Exception)
                {
                    // Reading the UUID throws when no sub-profile is selected. The fixed value
                    // used instead must then match a cached entry, or the popup stays closed.
                    SelectedUUID = "54321";
                }

                foreach (var subProfile in UserMethods.GetCurrentUser().SubProfiles)
                {
                    if (subProfile.UUID == SelectedUUID)
                    {
                        isLegitSubUser = true;
                    }
                }


            }
            if (isLegitSubUser)
                Navigation.PushPopupAsync(new SetProfileImagePopup(true, SelectedUUID));
        }
    }

}
