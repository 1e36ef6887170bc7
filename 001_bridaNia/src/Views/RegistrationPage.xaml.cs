/*
 * Collects a new user's name, surname, email, password, date of birth and gender from the page's
 * controls, checks them, and registers the account through ApiService. The register button runs
 * PassesValidation first and calls AttemptRegistration only when it returns true. The terms button
 * asks for a region, sets Constants.Region, fetches the matching terms URL and pushes a PDF terms
 * page. A later "AcceptedTCS" message from either terms page type sets _TermsAndConditionsAccepted
 * and swaps the visible frames. On a non-null registration result, the tokens go to SecureStorage,
 * the user and a welcome notification are serialized into Preferences, and the app switches to the
 * main page.
 */
using bridaNia.Api.Models;
using bridaNia.Helpers;
using bridaNia.Services;
using Newtonsoft.Json;
using Refit;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;
using Xamarin.Forms.Xaml;

namespace bridaNia.Views
{
    /// <summary>
    /// Registration page for patient registration
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegistrationPage : ContentPage
    {
        // Variable storing the app itself, used for navigation.
        private App _app;

        /// <summary>
        /// Has the guest checked Terms and Conditions?
        /// </summary>
        private bool _TermsAndConditionsAccepted;

        /// <summary>
        /// Registration page for patient registration
        /// </summary>
        /// <param name="app">The running instance of the app itself</param>
        public RegistrationPage(App app)
        {
            // The named controls such as slValidation and frameTcs are created here, so this runs
            // before the subscriptions whose handlers change them.
            InitializeComponent();
            _app = app;
            SubscribeMC();
            // The update check is started without being awaited, so the constructor returns while
            // it may still be running.
            CheckAPI();
        }

        /// <summary>
        /// Checking if a new version of API is available
        /// </summary>
        private async void CheckAPI()
        {
            await SystemMethods.CheckApiUpdatePeriod();
        }

        /// <summary>
        /// Subscribes to the terms and conditions acceptance messages.
        /// </summary>
        private async void SubscribeMC()
        {
            // Messages are matched on the sender's type, so each terms page type needs its own
            // subscription even though both handlers have the same body.
            MessagingCenter.Subscribe<TermsAndConditionsPage>(this, "AcceptedTCS", (sender) =>
            {
                // The control changes are queued onto the main thread, whatever thread sends the
                // message.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Hides any earlier validation message, such as the one asking to accept the
                    // terms.
                    slValidation.IsVisible = false;
                    frameTcs.IsVisible = false;
                    frameTcsAccepted.IsVisible = true;
                    _TermsAndConditionsAccepted = true;
                });
            });

            MessagingCenter.Subscribe<TermsAndConditionsPdfPage>(this, "AcceptedTCS", (sender) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    slValidation.IsVisible = false;
                    frameTcs.IsVisible = false;
                    frameTcsAccepted.IsVisible = true;
                    _TermsAndConditionsAccepted = true;
                });
            });
        }

        /// <summary>
        /// Ensures all fields meet the validity criteria
        /// </summary>
        /// <returns>Boolean indicating if fields are valid</returns>
        private async Task<bool> PassesValidation()
        {
            // The checks run in a fixed order and the first failure sets the message and returns,
            // so only one message is shown at a time. Whitespace-only names pass because only null
            // or empty is rejected.
            if (string.IsNullOrEmpty(entryRegistrationName.Text) || string.IsNullOrEmpty(entryRegistrationSurname.Text))
            {
                lblValidation.Text = "Enter your name and surname";
                slValidation.IsVisible = true;
                return false;
            }

            // This is a loose shape check: "a@b." has length 4 and contains both characters, so it
            // passes, while "a@b" fails for lacking a dot.
            if (string.IsNullOrEmpty(entryRegistrationEmail.Text) || !entryRegistrationEmail.Text.Contains("@") || !entryRegistrationEmail.Text.Contains(".") || entryRegistrationEmail.Text.Length < 4)
            {
                lblValidation.Text = "Your email address is required";
                slValidation.IsVisible = true;
                return false;
            }

            // since dob has a default value, we have to check the date
            if (dobPicker.Date.Year == DateTime.Now.Year)
            {
                // Any date in the current calendar year is treated as unset, including a real
                // birth date in this year.
                lblValidation.Text = "Provide your date of birth";
                slValidation.IsVisible = true;
                return false;
            }

            // SelectedIndex is -1 while no gender has been picked.
            if (genderPicker.SelectedIndex < 0)
            {
                lblValidation.Text = "Please select your gender";
                slValidation.IsVisible = true;
                return false;
            }

            // Only the two AcceptedTCS handlers set this flag, and nothing on this page clears it
            // again.
            if (!_TermsAndConditionsAccepted)
            {
                lblValidation.Text = "Accept the terms before registering";
                slValidation.IsVisible = true;
                return false;
            }

            // Clears the message left by an earlier failed attempt.
            lblValidation.Text = "";
            slValidation.IsVisible = false;
            return true;
        }

        /// <summary>
        /// If validation is successful, proceeds with attempting to register the new account.
        /// </summary>
        /// <returns></returns>
        private async Task AttemptRegistration()
        {
            busyindicator.Title = "Registering New Account";
            busyindicator.IsBusy = true;

            // Clear the timestamp of when the last self test was performed.
            Preferences.Remove("LastSelfTest");

            var api = RestService.For<IRefitApi>(Constants.ApiUrl);
            var newUser = new Api.Models.User();

            // Every platform other than iOS is reported as Android.
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                newUser.mobileType = "iOS";
            }
            else
            {
                newUser.mobileType = "Android";
            }

            newUser.Email = entryRegistrationEmail.Text.ToLower().Replace(" ", "");
            newUser.Name = entryRegistrationName.Text;
            newUser.Surname = entryRegistrationSurname.Text;
            newUser.Pwd = entryRegistrationPassword.Text;
            newUser.AppVersion = VersionTracking.CurrentVersion;
            newUser.Region = Constants.Region;
            // Only the picker's year, month and day are kept, and the time is fixed at 11:59:59.
            newUser.DateOfBirth = new DateTime(dobPicker.Date.Year, dobPicker.Date.Month, dobPicker.Date.Day, 11, 59, 59);
            // SelectedItem is non-null here because validation required SelectedIndex to be at
            // least 0.
            newUser.Gender = genderPicker.SelectedItem.ToString();
            // Every account registered from this page gets the general user role with the single
            // DiagnoseCovid19 permission, a fresh GUID and UTC timestamps.
            newUser.PrimaryRole = new UserRole
            {
                Description = "Guest User",
                Role = Role.GeneralUser,
                Permissions = new List<AccessPermissions>() { AccessPermissions.DiagnoseCovid19 },
                DtUtcAdded = DateTime.UtcNow,
                DtUtcLastUpdated = DateTime.UtcNow,
                GUID = Guid.NewGuid().ToString()
            };
            newUser.CurrentStatus = OnlineStatus.Available;
            // The push token is copied only when it is non-empty; otherwise PushToken keeps its
            // default.
            if (StaticData.pushToken != "")
            {
                newUser.PushToken = StaticData.pushToken;
            }

            try
            {
                // Perform the registration.
                busyindicator.Title = "Registering your Account";
                // The returned user replaces the local object; a null result is treated as an
                // email already in use.
                newUser = await ApiService.RegisterUser(newUser);
                if (newUser != null)
                {
                    // The tokens are kept in SecureStorage and then blanked on the object, so the
                    // JSON copy written to Preferences below does not carry them.
                    await SecureStorage.SetAsync("accessToken", newUser.AccessToken);
                    await SecureStorage.SetAsync("refreshToken", newUser.RefreshToken);
                    newUser.AccessToken = "";
                    newUser.RefreshToken = "";

                    // Store the current user in preferences.
                    Preferences.Set("CurrentUser", JsonConvert.SerializeObject(newUser));

                    // Prepare the shortened details required when performing a scan report.
                    Preferences.Set("CurrentUserUUID", newUser.UUID);

                    AppNotification notification = new AppNotification()
                    {
                        Title = "bridaNia Registration Confirmation",
                        Body = "Congratulations on successfully registering your new user account. Welcome to bridaNia!",
                        DT = DateTimeOffset.Now,
                        UUID = newUser.UUID
                    };

                    // The notification is stored as a single JSON string, replacing any earlier
                    // value under "AppNotification".
                    Preferences.Set("AppNotification", JsonConvert.SerializeObject(notification));

                    busyindicator.Title = "Updating Profile";

                    // Switch to the main page of the app.
                    _app.SwitchToPage("MainPage");

                    busyindicator.IsBusy = false;
                }
                else
                {

                    // The message stays visible for two seconds before the indicator is hidden and
                    // the user can edit the form again.
                    busyindicator.Title = "Error: This email address is already in use";

                    await Task.Delay(2000);
                    busyindicator.IsBusy = false;
                }
            }
            catch (ApiException ae)
            {
                // Only Refit's ApiException is caught here, and the raw response body is shown as
                // the indicator title for two seconds.
                var code = ae.StatusCode;
                var errorMessage = ae.Content;
                busyindicator.Title = errorMessage;
                await Task.Delay(2000);
                busyindicator.IsBusy = false;
            }
        }

        private void btnTerms_Clicked(object sender, EventArgs e)
        {
            ChooseRegionForTCs();
        }

        private async void ChooseRegionForTCs()
        {
            var TCsPdfFile = "";
            // The result is true for the "Southern Africa" button and false otherwise.
            var action = await DisplayAlert("Choose Region", "Which region will you be using bridaNia in?", "Southern Africa", "UK | Europe");
            if (action == true)
            {
                // Constants.Region is later copied into the new user's Region, so the region
                // chosen for the terms is also the one registered.
                Constants.Region = "SA";
                TCsPdfFile = await SystemMethods.FetchSystemUrlAsync("terms_SA");
            }
            else
            {
                Constants.Region = "UK";
                TCsPdfFile = await SystemMethods.FetchSystemUrlAsync("terms_UK");
            }

            // The pushed page is a TermsAndConditionsPdfPage, whose "AcceptedTCS" message is
            // handled by the second subscription.
            Navigation.PushAsync(new TermsAndConditionsPdfPage(TCsPdfFile) { Title = "Terms and Conditions" });
        }

        /// <summary>
        /// Makes the selected date visible once a date has been chosen.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnDateSelected(object sender, DateChangedEventArgs e)
        {
            dobPicker.TextColor = Color.Black;
        }

        private void GenderPicker_OnSelectedIndexChanged(object sender, EventArgs e)
        {
            // The picker title mirrors the chosen item's text.
            genderPicker.Title = (sender as Picker).SelectedItem.ToString();
        }

        private void GenderPicker_OnFocused(object sender, FocusEventArgs e)
        {
            // On focus, the title shows "Male" before any item has been chosen.
            genderPicker.Title = "Male";
        }

        private async void RegisterButton_OnClicked(object sender, EventArgs e)
        {
            // Ensure we pass all the validation tests.
            if (await PassesValidation())
            {
                // Registration starts only after every validation check has passed.
                await AttemptRegistration();
            }
        }

        private void ButtonDOB_Clicked(object sender, EventArgs e)
        {
            
        }

        private void ButtonCloseDOB_Clicked(object sender, EventArgs e)
        {
            
        }
    }
}
