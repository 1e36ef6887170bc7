/*
 * Lets the signed-in user edit their own primary profile and create or edit family sub-profiles on
 * one form. Three fields (_isNewProfile, _profileType, _selectedSubProfile) record which profile
 * the form shows. They are set when a profile is loaded, when the add-profile button resets the
 * form, or when SubProfileListPopup sends "PROFILE_SELECTED". The save button reads these fields
 * to choose AttemptProfileUpdate, CreateSubUser or UpdateSubUser. Each of those calls ApiService,
 * rewrites the "CurrentUser" JSON in Preferences, briefly shows a status in the busy indicator and
 * pops the page. SetProfileImagePopup reports avatar changes back through MessagingCenter
 * messages, and the page handles them by reloading the data and redrawing the avatar.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using bridaNia.Api.Models;
using bridaNia.Helpers;
using bridaNia.Services;
using bridaNia.Views.Patient.Popups;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using Syncfusion.SfBusyIndicator.XForms;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ImageSource = Xamarin.Forms.ImageSource;

namespace bridaNia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditProfilePage : ContentPage
    {
        /// <summary>
        /// Set false whenever an existing profile is loaded and true by StartNewProfile;
        /// SaveChanges_Button_OnClicked reads it only when _profileType is SubUser, to pick create
        /// versus update.
        /// </summary>
        bool _isNewProfile = true;

        /// <summary>
        /// Selects the save path and whether the avatar popup may open; until first assigned it
        /// holds the enum's zero value.
        /// </summary>
        ProfileType _profileType;
        /// <summary>
        /// Null while the primary profile is shown; InitPageForSelectedSubProfile and UpdateSubUser
        /// read its UUID, so it must be set before either runs.
        /// </summary>
        SubProfile _selectedSubProfile;

        public EditProfilePage()
        {
            // Must run first because InitGR and SetDisplayHeight use the named XAML elements
            // GridAvatar and ScrollViewDetails.
            InitializeComponent();
            InitGR();

            SubscribeMC();
            SetDisplayHeight();
        }

        /// <summary>
        /// Registers three MessagingCenter handlers with this page as subscriber; there is no
        /// await, so every subscription is in place before the constructor returns.
        /// </summary>
        private async void SubscribeMC()
        {
            // An avatar change on the primary profile reloads everything through InitPage, which
            // also resets the mode fields to the primary profile.
            MessagingCenter.Subscribe<SetProfileImagePopup>(this, "AvatarUpdatedInitProfilePage", (sender) =>
            {
                InitPage();
            });
            
            // arg is the UUID of the sub-user whose image changed; the handler fetches that user
            // fresh from the API and copies it into the stored parent user's SubProfiles.
            MessagingCenter.Subscribe<SetProfileImagePopup, string>(this, "SubUserProfileImageUpdated", async (sender, arg) =>
            {
                User newUser = new User();
                User ThisUser = UserMethods.GetCurrentUser();
                if (ThisUser != null)
                {
                    newUser = await ApiService.GetUser(arg);

                    // Matches by UUID and stops at the first hit; if none matches, the list is
                    // unchanged but it is still re-saved and the avatar still switches.
                    foreach(SubProfile s in ThisUser.SubProfiles)
                    {
                        if(s.UUID == newUser.UUID)
                        {
                            Logger.DebugMsg(newUser.UUID);
                            s.Name = newUser.Name;
                            s.Surname = newUser.Surname;
                            s.Gender = newUser.Gender;
                            s.Avatar = newUser.Avatar;
                            break;
                        }
                    }

                    // Written under the same "CurrentUser" key that the save methods use, so the
                    // stored sub-profile list carries the new name, gender and avatar.
                    string jsonstring = JsonConvert.SerializeObject(ThisUser);
                    Preferences.Set("CurrentUser", jsonstring);

                    SwitchProfileImageTo(newUser.Avatar);
                }
            });
            
            MessagingCenter.Subscribe<SubProfileListPopup, SubProfile>(this, "PROFILE_SELECTED", async (sender, arg) =>
            {
                if (arg.ProfileType == ProfileType.User)
                {
                    // InitPage is async void and sets these same fields itself after its await, so
                    // the assignments here take effect straight away while the load finishes
                    // later.
                    InitPage();
                    _isNewProfile = false;
                    _profileType = ProfileType.User;
                    _selectedSubProfile = null;
                    // Set here because InitPage only updates the secondary heading.
                    Label_PrimaryHeading.Text = "YOUR PRIMARY PROFILE";
                    Label_SecondaryHeading.Text = "Add additional family profiles for minors.  Test results and status will be sent to your device and grouped under your profile.";
                }
                else
                {
                    _isNewProfile = false;
                    _profileType = ProfileType.SubUser;
                    _selectedSubProfile = arg;
                    // The fields are assigned first because InitPageForSelectedSubProfile reads
                    // _selectedSubProfile.UUID.
                    InitPageForSelectedSubProfile();
                    Label_PrimaryHeading.Text = "SUB-PROFILE";
                    Label_SecondaryHeading.Text = "All test results and status for sub-profiles will be sent to this device and grouped under the main profile.";
                }
            });
        }

        /// <summary>
        /// Loads the stored current user; while it is null, it waits two seconds and calls itself
        /// again (a new async void call each time), with no retry limit. Once a user exists, it
        /// switches to primary-profile mode and fills every field.
        /// </summary>
        private async void InitPage()
        {
            User u = await UserMethods.GetCurrentUserAsync();
            if (u == null)
            {
                await Task.Delay(2000);
                InitPage();
            }
            else
            {
                _isNewProfile = false;
                _profileType = ProfileType.User;
                _selectedSubProfile = null;
                Label_SecondaryHeading.Text = "Add additional family profiles for minors. Test results and status will be sent to your device and grouped under your profile.";

                // Email is editable only for the primary profile; the sub-profile and new-profile
                // paths disable and dim it.
                entryRegistrationEmail.IsEnabled = true;
                entryRegistrationEmail.Opacity = 1;

                entryRegistrationName.Text = u.Name;
                entryRegistrationSurname.Text = u.Surname;
                entryRegistrationEmail.Text = u.Email;

                // An empty avatar is passed on as "default", which SwitchProfileImageTo draws as
                // the bundled image with initials.
                if (!String.IsNullOrEmpty(u.Avatar))
                {
                    SwitchProfileImageTo(u.Avatar);
                }
                else
                {
                    SwitchProfileImageTo("default");
                }


                //Get DOB
                if (u.DateOfBirth.HasValue)
                {
                    // The stored value is converted to local time for display; with no date, the
                    // picker keeps whatever it last showed, unlike the sub-profile path.
                    dobPicker.Date = u.DateOfBirth.Value.ToLocalTime();
                    dobPicker.TextColor = Color.Black;
                }

                //Get Gender
                if (!String.IsNullOrEmpty(u.Gender))
                {
                    // Matches case-insensitively and maps to indices 0, 1 and 2, so the picker's
                    // items must stay in that order; the save methods write back SelectedItem
                    // text. An unknown value clears the selection and hides the text, and an empty
                    // gender leaves the picker untouched.
                    switch (u.Gender.ToLower())
                    {
                        case "male":
                            genderPicker.SelectedIndex = 0;
                            genderPicker.TextColor = Color.Black;
                            break;
                        case "female":
                            genderPicker.SelectedIndex = 1;
                            genderPicker.TextColor = Color.Black;
                            break;
                        case "other":
                            genderPicker.SelectedIndex = 2;
                            genderPicker.TextColor = Color.Black;
                            break;
                        default:
                            genderPicker.SelectedIndex = -1;
                            genderPicker.TextColor = Color.Transparent;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Dividing pixels by density gives device-independent units; e.g. 2400 px at density 3 is
        /// 800, leaving a scroll view height of 530 after reserving 270 for the rest of the page.
        /// </summary>
        private async void SetDisplayHeight()
        {
            var displayInfo = DeviceDisplay.MainDisplayInfo;
            var displayheight = displayInfo.Height / displayInfo.Density;
            Logger.DebugMsg("ScreenHeight:" + displayheight.ToString());
            ScrollViewDetails.HeightRequest = displayheight - 270;
        }

        /// <summary>
        /// Reads the sub-user from the API by UUID rather than from the stored SubProfiles copy, so
        /// the form shows server values including email.
        /// </summary>
        private async void InitPageForSelectedSubProfile()
        {
            User u = await ApiService.GetUser(_selectedSubProfile.UUID);
            

            entryRegistrationEmail.IsEnabled = false;
            entryRegistrationEmail.Opacity = 0.5;
            _profileType = ProfileType.SubUser;
            _isNewProfile = false;

            entryRegistrationName.Text = u.Name;
            entryRegistrationSurname.Text = u.Surname;
            entryRegistrationEmail.Text = u.Email;

            // Called explicitly to refresh the header label from the just-filled entries.
            UpdateName();

            if (!String.IsNullOrEmpty(u.Avatar))
            {
                SwitchProfileImageTo(u.Avatar);
            }
            else
            {
                SwitchProfileImageTo("default");
            }

            //Get DOB
            if (u.DateOfBirth.HasValue)
            {
                dobPicker.Date = u.DateOfBirth.Value.ToLocalTime();
                dobPicker.TextColor = Color.Black;
            }
            else
            {
                // With no stored date, the picker shows today in transparent text so it looks
                // empty until OnDateSelected or DobPicker_OnFocused turns the text black.
                dobPicker.Date = DateTime.Today.ToLocalTime();
                dobPicker.TextColor = Color.Transparent;
            }

            //Get Gender
            if (!String.IsNullOrEmpty(u.Gender))
            {
                switch (u.Gender.ToLower())
                {
                    case "male":
                        genderPicker.SelectedIndex = 0;
                        genderPicker.TextColor = Color.Black;
                        break;
                    case "female":
                        genderPicker.SelectedIndex = 1;
                        genderPicker.TextColor = Color.Black;
                        break;
                    case "other":
                        genderPicker.SelectedIndex = 2;
                        genderPicker.TextColor = Color.Black;
                        break;
                    default:
                        genderPicker.SelectedIndex = -1;
                        genderPicker.TextColor = Color.Transparent;
                        break;
                }
            }

        }

        /// <summary>
        /// Builds the header from both entries, upper-cased and joined by a space, e.g. "Ann" and
        /// "Lee" become "ANN LEE"; only an empty first name shows "NEW PROFILE".
        /// </summary>
        private async void UpdateName()
        {
            if (entryRegistrationName.Text != "")
            {
                lblName.Text = entryRegistrationName.Text.ToUpper() + " " + entryRegistrationSurname.Text.ToUpper();
            }
            else
            {
                lblName.Text = "NEW PROFILE";
            }
        }

        /// <summary>
        /// Clears the form and sets SubUser mode with _isNewProfile true, so the next save goes to
        /// CreateSubUser; _selectedSubProfile keeps its previous value.
        /// </summary>
        private async void StartNewProfile()
        {
            dobPicker.Date = DateTime.Today;
            genderPicker.SelectedIndex = -1;
            dobPicker.TextColor = Color.Transparent;
            genderPicker.TextColor = Color.Transparent;
            // The email field is disabled but its text is not cleared here, so CreateSubUser sends
            // whatever email text the field last held.
            entryRegistrationEmail.IsEnabled = false;

            entryRegistrationName.Text = "";
            entryRegistrationSurname.Text = "";
            lblName.Text = "NEW PROFILE";
            entryRegistrationEmail.Opacity = 0.5;
            _profileType = ProfileType.SubUser;
            _isNewProfile = true;
        }

        private async void InitGR()
        {
            // Tapping the avatar area opens the image popup, subject to the checks in
            // ShowEditProfileImagePopup.
            var tapGestureRecognitionImage = new TapGestureRecognizer();
            tapGestureRecognitionImage.Tapped += (sender, e) => { ShowEditProfileImagePopup(); };
            GridAvatar.GestureRecognizers.Add(tapGestureRecognitionImage);
        }

        /// <summary>
        /// The primary profile opens the popup with an empty UUID. A sub-profile opens it only if
        /// its UUID is among the stored user's SubProfiles.
        /// </summary>
        private async void ShowEditProfileImagePopup()
        {
            string profileUUID = "";
            bool IsMyProfile = true;
            if (_profileType == ProfileType.SubUser)
            {
                IsMyProfile = false;
                // In new-profile mode with no selected sub-profile, this is null, so no stored
                // entry matches and the popup stays closed.
                profileUUID = _selectedSubProfile?.UUID;
                User ThisUser = UserMethods.GetCurrentUser();
                foreach (SubProfile s in ThisUser.SubProfiles)
                {
                    if (s.UUID == profileUUID)
                    {
                        IsMyProfile = true;
                    }
                }
            }

            if (IsMyProfile)
            {
                // The flag and UUID go to SetProfileImagePopup, which answers through the messages
                // subscribed in SubscribeMC; the push is not awaited.
                Navigation.PushPopupAsync(new SetProfileImagePopup(true, profileUUID));
            }
        }

        private void OnDateSelected(object sender, DateChangedEventArgs e)
        {
            dobPicker.TextColor = Color.Black;
        }

        private void GenderPicker_OnSelectedIndexChanged(object sender, EventArgs e)
        {
            // A cleared selection (index -1, as set by StartNewProfile) is ignored, so the title
            // keeps its last text.
            if ((sender as Picker).SelectedIndex < 0)
                return;
            genderPicker.Title = (sender as Picker).SelectedItem.ToString();
            genderPicker.TextColor = Color.Black;
        }

        private void GenderPicker_OnFocused(object sender, FocusEventArgs e)
        {
            // On focus, the title shows "Male" in black before any item is chosen.
            genderPicker.Title = "Male";
            genderPicker.TextColor = Color.Black;
        }

        private async void SaveChanges_Button_OnClicked(object sender, EventArgs e)
        {
            // The save methods catch only Refit.ApiException; any other exception, such as a null
            // picker selection, lands in the catch below, which hides the busy indicator so it
            // cannot stay on screen.
            try
            {
                if (_profileType == ProfileType.User)
                {
                    await AttemptProfileUpdate();
                }
                else
                {
                    if(_isNewProfile)
                        await CreateSubUser();
                    else
                        await UpdateSubUser();
                }
            }
            catch (Exception Ex)
            {
                Logger.Exception(Ex, "SaveChangesButtonClicked (UpdateProfile)");
                busyindicator.IsBusy = false;
            }
        }

        /// <summary>
        /// Starts from the server's copy of the sub-user and overlays the form values before
        /// sending the update. It then refreshes the matching stored SubProfile, persists it and
        /// pops the page.
        /// </summary>
        private async Task<bool> UpdateSubUser()
        {
            busyindicator.Title = "Updating Sub-Profile";
            busyindicator.IsBusy = true;

            User updatedUser = new User();
            try
            {
                User u = await ApiService.GetUser(_selectedSubProfile.UUID);
                u.ProfileType = ProfileType.SubUser;
                u.Email = entryRegistrationEmail.Text.ToLower();
                u.Name = entryRegistrationName.Text;
                u.Surname = entryRegistrationSurname.Text;
                // Keeps only the picker's year, month and day and fixes the time at 11:59:59, the
                // same as the other two save paths.
                u.DateOfBirth = new DateTime(dobPicker.Date.Year, dobPicker.Date.Month, dobPicker.Date.Day, 11,59,59);
                // With no gender selected, SelectedItem is null and this throws outside the Refit
                // catch, so it is handled by SaveChanges_Button_OnClicked.
                u.Gender = genderPicker.SelectedItem.ToString();

                updatedUser = await ApiService.UpdateUser(u);


                //Update details in Preferences:
                User CurrentUser = UserMethods.GetCurrentUser();
                SubProfile subProfile;
                // Reached from the save button only when _isNewProfile is false, so the else
                // branch runs on that path; the first branch builds a fresh entry and drops any
                // stored entry with the same UUID.
                if (_isNewProfile)
                {
                    subProfile = new SubProfile();
                    subProfile.Name = updatedUser.Name;
                    subProfile.Surname = updatedUser.Surname;
                    subProfile.Gender = updatedUser.Gender;
                    subProfile.DateOfBirth = updatedUser.DateOfBirth;
                    subProfile.DtUtcRegistered = updatedUser.DtUtcRegistered;
                    subProfile.DtUtcLastUpdated = updatedUser.DtUtcLastUpdated;
                    subProfile.Avatar = updatedUser.Avatar;
                    subProfile.UUID = updatedUser.UUID;
                    CurrentUser.SubProfiles.RemoveAll(x => x.UUID == updatedUser.UUID);

                }
                else
                {
                    // Find returns null when no stored sub-profile has this UUID.
                    subProfile = CurrentUser.SubProfiles.Find(x => x.UUID == updatedUser.UUID);
                    subProfile.Name = updatedUser.Name;
                    subProfile.Surname = updatedUser.Surname;
                    subProfile.Gender = updatedUser.Gender;
                    subProfile.DateOfBirth = updatedUser.DateOfBirth;
                    subProfile.DtUtcRegistered = updatedUser.DtUtcRegistered;
                    subProfile.DtUtcLastUpdated = updatedUser.DtUtcLastUpdated;
                    subProfile.Avatar = updatedUser.Avatar;

                    // Removing by UUID and then adding the object back below leaves one entry for
                    // that UUID, moved to the end of the list.
                    CurrentUser.SubProfiles.RemoveAll(x => x.UUID == subProfile.UUID);
                }

                CurrentUser.SubProfiles.Add(subProfile);

                string jsonstring = JsonConvert.SerializeObject(CurrentUser);
                Preferences.Set("CurrentUser", jsonstring);

                if (_isNewProfile)
                {
                    busyindicator.Title = "Sub-Profile Created";
                }
                else
                {
                    busyindicator.Title = "Sub-Profile Updated";
                }
                await Task.Delay(1000);
                busyindicator.IsBusy = false;
                Navigation.PopAsync();
            }
            catch (Refit.ApiException Ex)
            {
                Logger.Exception(Ex, "UpdateSubProfile");

                busyindicator.Title = Ex.Content;
                await Task.Delay(2000);
                busyindicator.IsBusy = false;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds a sub-user from the form, links it to the signed-in user through ParentUUID and
        /// registers it. It then appends a SubProfile built from the server response to the stored
        /// list.
        /// </summary>
        private async Task<bool> CreateSubUser()
        {
            busyindicator.Title = "Registering New Sub-Profile";
            busyindicator.IsBusy = true;

            User newUser = new User();
            newUser.ProfileType = ProfileType.SubUser;
            newUser.ParentUUID = UserMethods.GetUserUUID();
            newUser.Email = entryRegistrationEmail.Text.ToLower();
            newUser.Name = entryRegistrationName.Text;
            newUser.Surname = entryRegistrationSurname.Text;
            DateTime newDate = new DateTime(dobPicker.Date.Year, dobPicker.Date.Month, dobPicker.Date.Day, 11,59,59);
            newUser.DateOfBirth = newDate;
            newUser.Gender = genderPicker.SelectedItem.ToString();
            try
            {
                // The server response replaces newUser, so the stored entry carries
                // server-assigned values such as UUID and timestamps.
                newUser = await ApiService.RegisterUser(newUser);
                
                //Update preferences with the new subuser
                User CurrentUser = UserMethods.GetCurrentUser();
                SubProfile subProfile = new SubProfile();
                subProfile.Name = newUser.Name;
                subProfile.Surname = newUser.Surname;
                subProfile.Gender = newUser.Gender;
                subProfile.DateOfBirth = newUser.DateOfBirth;
                subProfile.DtUtcRegistered = newUser.DtUtcRegistered;
                subProfile.DtUtcLastUpdated = newUser.DtUtcLastUpdated;
                subProfile.Avatar = newUser.Avatar;
                subProfile.UUID = newUser.UUID;
                CurrentUser.SubProfiles.Add(subProfile);
                string jsonstring = JsonConvert.SerializeObject(CurrentUser);
                Preferences.Set("CurrentUser", jsonstring);
                

                busyindicator.Title = "Sub-Profile Created";
                await Task.Delay(1000);
                busyindicator.IsBusy = false;
                Navigation.PopAsync();

            }
            catch (Refit.ApiException Ex)
            {
                busyindicator.Title = Ex.Content;
                await Task.Delay(2000);
                busyindicator.IsBusy = false;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Edits the primary profile in two stages. First it overlays the form on the stored user;
        /// a failure there is only logged, and the update continues with whatever newUser holds.
        /// Then it sends the update and stores the response.
        /// </summary>
        private async Task<bool> AttemptProfileUpdate()
        {
            busyindicator.Title = "Updating your Profile";
            busyindicator.IsBusy = true;

            User newUser = new User();
            

            try
            {
                newUser = await UserMethods.GetCurrentUserAsync();
                newUser.Name = entryRegistrationName.Text;
                newUser.Surname = entryRegistrationSurname.Text;
                DateTime newDate = new DateTime(dobPicker.Date.Year, dobPicker.Date.Month, dobPicker.Date.Day, 11,59,59);
                newUser.DateOfBirth = newDate;
                newUser.Gender = genderPicker.SelectedItem.ToString();
            }
            catch (Exception Ex)
            {
                Logger.Exception(Ex, "AttemptProfileUpdate(trc1)");
            }

            try
            {
                newUser = await ApiService.UpdateUser(newUser);
                // The tokens are blanked on the response before it is serialised, so the stored
                // "CurrentUser" JSON keeps no tokens from it.
                newUser.AccessToken = "";
                newUser.RefreshToken = "";

                string jsonstring = JsonConvert.SerializeObject(newUser);
                Preferences.Set("CurrentUser", jsonstring);
                // The UUID is also stored under its own key next to the full JSON.
                Preferences.Set("CurrentUserUUID", newUser.UUID);

                busyindicator.Title = "Profile Updated";
                // Broadcasts "UserProfileUpdated" with this page as sender to any subscribers.
                MessagingCenter.Send(this, "UserProfileUpdated");
                await Task.Delay(1000);
                busyindicator.IsBusy = false;
                Navigation.PopAsync();
            }
            catch (Refit.ApiException Ex)
            {
                busyindicator.Title = Ex.Content;
                await Task.Delay(2000);
                busyindicator.IsBusy = false;
                Logger.Exception(Ex, "AttemptProfileUpdate(trc2)");

                return false;
            }
            return true;
        }

        /// <summary>
        /// Rebuilds the avatar as a single AvatarView in GridAvatar. The initials always come from
        /// the current primary user, even when a sub-profile is shown.
        /// </summary>
        private async void SwitchProfileImageTo(string imageURL)
        {
            try
            {
                User u = await UserMethods.GetCurrentUserAsync();

                // Any URL containing "default" in any case, or an empty one, uses the bundled
                // image; otherwise a remote image is loaded.
                if (imageURL.ToLower().Contains("default") || imageURL == "")
                {
                    AvatarView av = new AvatarView()
                    {
                        HorizontalOptions = LayoutOptions.Center,
                        Text = u.Name.Substring(0, 1).ToUpper() + u.Surname.Substring(0, 1).ToUpper(),
                        Size = 98,
                        Color = Color.FromHex("#1b63a2"),
                        BorderColor = Color.Black,
                        TextColor = Color.White,
                        Source = "defaultavatar.png",
                    };
                    // Opacity goes from 0.1 to 1 with no awaited animation in between, so the view
                    // appears at full opacity.
                    av.Opacity = 0.1;
                    // Clearing first keeps exactly one avatar in the grid.
                    GridAvatar.Children.Clear();
                    GridAvatar.Children.Add(av);
                    av.Opacity = 1;
                }
                else
                {
                    // Caching is disabled so that a new image uploaded to the same URL is fetched
                    // again; an invalid URL throws here and is swallowed below.
                    var profimageurl = new UriImageSource { Uri = new Uri(imageURL), CachingEnabled = false, CacheValidity = new TimeSpan(0, 0, 0, 1) };

                    AvatarView av = new AvatarView()
                    {
                        HorizontalOptions = LayoutOptions.Center,
                        Text = u.Name.Substring(0, 1).ToUpper() + u.Surname.Substring(0, 1).ToUpper(),
                        Size = 98,
                        BorderColor = Color.Black,
                        TextColor = Color.White,
                        Color = Color.FromHex("#1b63a2"),
                        Source = profimageurl
                    };
                    av.Opacity = 0.1;
                    GridAvatar.Children.Clear();
                    GridAvatar.Children.Add(av);
                    av.Opacity = 1;
                }
            }
            catch (Exception ex)
            {
            }
        }

        private async void Button_AddNewProfile_OnClicked(object sender, EventArgs e)
        {
            // Switches the form into new sub-profile mode with the scale animation.
            DisplayEmptyProfile();
        }

        private void On_EntryName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Keeps the header label in step with typing; the surname handler does the same.
            UpdateName();
        }

        private void On_EntrySurname_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateName();
        }

        private void DobPicker_OnFocused(object sender, FocusEventArgs e)
        {
            // Shows the date text as soon as the picker gets focus, even if the date is left
            // unchanged.
            dobPicker.TextColor = Color.Black;
        }

        private void Button_CancelAddProfile_OnClicked(object sender, EventArgs e)
        {
            DisplayMainProfile();
        }

        /// <summary>
        /// Shrinks the form over 300 ms, waits 100 ms, reloads the primary profile and restores the
        /// buttons and headings, then grows it back. Because InitPage is async void, the fields may
        /// fill after the grow has started.
        /// </summary>
        private async void DisplayMainProfile()
        {
            Button_CancelAddProfile.IsVisible = false;
            await gridProfileDetails.ScaleTo(0, 300, Easing.CubicOut);
            await Task.Delay(100);
            InitPage();
            Button_AddProfile.IsVisible = true;
            Button_SwitchProfile.IsVisible = true;
            Button_SaveChanges.Text = "SAVE CHANGES";
            Label_PrimaryHeading.Text = "YOUR PRIMARY PROFILE";
            Label_SecondaryHeading.Text = "You may add additional family profiles for minors. Test results and status will be sent to your device and grouped under your profile.";
            await gridProfileDetails.ScaleTo(1, 300, Easing.CubicOut);
        }

        /// <summary>
        /// The reverse of DisplayMainProfile: hides the add and switch buttons and resets the form
        /// while it is scaled to zero. The button's text changes, but saving is routed by the
        /// fields that StartNewProfile set.
        /// </summary>
        private async void DisplayEmptyProfile()
        {
            Button_AddProfile.IsVisible = false;
            Button_SwitchProfile.IsVisible = false;
            await gridProfileDetails.ScaleTo(0, 300, Easing.CubicOut);
            await Task.Delay(100);
            StartNewProfile();
            // StartNewProfile has just cleared both entries, so this shows "NEW PROFILE".
            UpdateName();
            // The placeholder still shows the primary user's initials, since SwitchProfileImageTo
            // always reads them from the current user.
            SwitchProfileImageTo("default");
            Button_CancelAddProfile.IsVisible = true;
            Button_SaveChanges.Text = "ADD SUB-PROFILE";
            Label_PrimaryHeading.Text = "ADDING SUB-PROFILE";
            Label_SecondaryHeading.Text = "Please ensure that the details for the sub-profile are correct. All test results will be delivered to your device.";
            await gridProfileDetails.ScaleTo(1, 300, Easing.CubicOut);
        }

        private void Button_SwitchProfile_OnClicked(object sender, EventArgs e)
        {
            // The profile chosen in the popup comes back through the "PROFILE_SELECTED" handler in
            // SubscribeMC.
            Navigation.PushPopupAsync(new SubProfileListPopup());
        }
    }
}
