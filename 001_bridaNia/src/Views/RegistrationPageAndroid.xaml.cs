/*
 * Runs a sign-up form: it checks the entered name, email, birth date, gender and terms acceptance,
 * builds a User from them and sends it through ApiService.RegisterUser. On success it stores the
 * returned tokens in SecureStorage, saves the user and a welcome notification in Preferences, and
 * asks the App to switch to MainPage. Acceptance of the terms comes back from the terms pages as
 * an "AcceptedTCS" message that sets a private flag. The region picked before opening the terms is
 * written to Constants.Region, which registration later copies into the user.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;
using Xamarin.Forms.Xaml;
using Syncfusion.XForms.Pickers;
using System.ComponentModel;
using Newtonsoft.Json;
using Refit;
using Xamarin.Essentials;
using Acr.UserDialogs;
using bridaNia.Helpers;
using bridaNia.Services;
using bridaNia.Api.Models;

namespace bridaNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegistrationPageAndroid : ContentPage
    {
        // === PROPERTIES
        App _app;
        /// <summary>
        /// Set to true only by the "AcceptedTCS" handlers and never reset here; PassesValidation
        /// refuses registration while it is false.
        /// </summary>
        private bool _TermsAndConditionsAccepted;

        public RegistrationPageAndroid(App app)
        {
            InitializeComponent();

            _app = app; 
            SubscribeMC();
            InitGR();
        }

        private async void CheckAPI()
        {
            // Check if Updates are available if app has been Upgraded... 
            await SystemMethods.CheckApiUpdatePeriod();
        }

        private async void InitGR()
        {
            // Tap Gesture Recognizers
            TapGestureRecognizer dobTapRecognizer = new TapGestureRecognizer();
            // Tapping the date-of-birth hint label opens the Syncfusion date picker, the same as
            // ButtonDOB_Clicked.
            dobTapRecognizer.Tapped += (sender, e) =>
            {
                dobPicker.IsOpen = true;
            }; dobHint.GestureRecognizers.Add(dobTapRecognizer);
        }    

        private async void SubscribeMC()
        {
            // Terms updated, and accepted through TermsAndConditionsPage
            MessagingCenter.Subscribe<TermsAndConditionsPage>(this, "AcceptedTCS", (sender) =>
            {
                // The message may arrive off the UI thread, so the view changes and the flag
                // update are posted to the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    slValidation.IsVisible = false;
                    frameTcs.IsVisible = false;
                    frameTcsAccepted.IsVisible = true;
                    _TermsAndConditionsAccepted = true;
                });
            });

            // Terms updated, and accepted through TermsAndConditionsPdfPage
            MessagingCenter.Subscribe<TermsAndConditionsPdfPage>(this, "AcceptedTCS", (sender) =>
            {
                // Same handling as the handler above, for acceptance that comes from the PDF terms
                // page.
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
        /// Checks run in a fixed order and stop at the first failure, which puts its message in
        /// lblValidation and shows slValidation; it awaits nothing, so it completes synchronously.
        /// </summary>
        private async Task<bool> PassesValidation()
        {
            if (string.IsNullOrEmpty(entryRegistrationName.Text) || string.IsNullOrEmpty(entryRegistrationSurname.Text))
            {
                lblValidation.Text = "Enter your name and surname";
                slValidation.IsVisible = true;
                return false;
            }

            // A loose shape check: "a@b." passes (it has '@' and '.' and four characters), while
            // "ab.c" fails for lacking '@'.
            if (string.IsNullOrEmpty(entryRegistrationEmail.Text) || entryRegistrationEmail.Text.Contains("@") == false || entryRegistrationEmail.Text.Contains(".") == false || entryRegistrationEmail.Text.Length < 4)
            {
                lblValidation.Text = "Your email address is required";
                slValidation.IsVisible = true;
                return false;
            }     
            
            // Any date in the current calendar year counts as not provided; a date in 1990 passes.
            if (dobPicker.Date.Year == DateTimeOffset.Now.Year)
            {
                lblValidation.Text = "Provide your date of birth";
                slValidation.IsVisible = true;
                return false;
            }

            if (genderPicker.SelectedIndex < 0)
            {
                lblValidation.Text = "Please select your gender";
                slValidation.IsVisible = true;
                return false;
            }

            if (_TermsAndConditionsAccepted == false)
            {
                lblValidation.Text = "Accept the terms before registering";
                slValidation.IsVisible = true;
                return false;
            }

            lblValidation.Text = "";
            slValidation.IsVisible = false;
            return true;
        }

        private async Task AttemptRegistration()
        {
            busyindicator.Title = "Registering New Account";
            busyindicator.IsBusy = true;

            // Clear any LastSelfTest, in case user moved between accounts
            Preferences.Remove("LastSelfTest");

            // Registration itself goes through ApiService.RegisterUser below.
            var api = RestService.For<IRefitApi>(Constants.ApiUrl);

            User newUser = new User();

            // mobileType
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                newUser.mobileType = "iOS";
            }
            else
            {
                newUser.mobileType = "Android";
            }

            newUser.Region = Constants.Region;
            newUser.Email = entryRegistrationEmail.Text.ToLower().Replace(" ", ""); // lower-case, and remove any spaces
            newUser.Name = entryRegistrationName.Text;
            newUser.Surname = entryRegistrationSurname.Text;
            newUser.Pwd = entryRegistrationPassword.Text;
            newUser.Avatar = "defaultavatar.png";
            // The picked day is stored with a fixed time of 11:59:59; picking 3 May 1990 yields
            // 1990-05-03 11:59:59.
            var dobDateTime = new DateTime(dobPicker.Date.Year, dobPicker.Date.Month, dobPicker.Date.Day, 11, 59, 59);
            newUser.DateOfBirth = dobDateTime;
            // Safe to read because PassesValidation already required SelectedIndex >= 0.
            newUser.Gender = genderPicker.SelectedItem.ToString();

            // New users start off as lowly Demo Users
            newUser.PrimaryRole = new UserRole() { Description = "Guest User", Role = Role.DemoUser, Permissions = new System.Collections.Generic.List<AccessPermissions>() { AccessPermissions.User }, DtUtcAdded = DateTime.UtcNow, DtUtcLastUpdated = DateTime.UtcNow, GUID = Guid.NewGuid().ToString() };

            // CurrentStatus
            newUser.CurrentStatus = OnlineStatus.Online;

            // Device PushToken
            if (StaticData.pushToken != "")
            {
                // The push token is attached only when one has been stored; otherwise PushToken is
                // left unset.
                newUser.PushToken = StaticData.pushToken;
            }

            try
            {
                busyindicator.Title = "Registering your Account";
                
                // The returned object replaces the local one, so the tokens and UUID saved below
                // come from the server's reply.
                newUser = await ApiService.RegisterUser(newUser);

                if (newUser != null)
                {
                    // Securely save accessToken and refreshToken
                    await SecureStorage.SetAsync("accessToken", newUser.AccessToken);
                    // Both tokens must be written before they are blanked on the next line, or
                    // they would be lost.
                    await SecureStorage.SetAsync("refreshToken", newUser.RefreshToken);

                    // Clear tokens from newUser object
                    newUser.AccessToken = ""; newUser.RefreshToken = "";

                    // Serialized after the tokens were cleared, so the user JSON in Preferences
                    // holds no tokens.
                    Preferences.Set("CurrentUser", JsonConvert.SerializeObject(newUser));
                    Preferences.Set("CurrentUserUUID", newUser.UUID);

                    // Add AppNotification, and SET
                    AppNotification n = new AppNotification() { DT = DateTimeOffset.Now, UUID = newUser.UUID };
                    n.Title = "bridaNia Registration Confirmation";
                    n.Body = "Congratulations on successfully registering your new user account. Welcome to bridaNia!";
                    // Stored under a single key, so it replaces any notification saved earlier.
                    Preferences.Set("AppNotification", JsonConvert.SerializeObject(n));

                    // == Navigate on
                    busyindicator.Title = "Updating Profile";
                    // The short pause keeps the "Updating Profile" title on screen before the page
                    // switch.
                    await Task.Delay(500);
                    _app.SwitchToPage("MainPage");
                    busyindicator.IsBusy = false;
                }
                else
                {
                    // A null reply is reported as an email already in use; the message stays for
                    // two seconds before the indicator closes.
                    busyindicator.Title = "Error: This email address is already in use";
                    await Task.Delay(2000);
                    busyindicator.IsBusy = false;
                }
            }
            catch (ApiException apiEx)
            {
                var statusCode = apiEx.StatusCode;
                var content = apiEx.Content;

                // The server's response body is shown as the busy-indicator title for two seconds.
                busyindicator.Title = content;
                await Task.Delay(2000);
                busyindicator.IsBusy = false;
            }
        }

        void btnTerms_Clicked(System.Object sender, System.EventArgs e)
        {
            ChooseRegionForTCs();
        }

        private async void ChooseRegionForTCs()
        {
            // Region & TCS
            string url = "";

            // DisplayAlert returns true for the accept button, "Southern Africa", which maps to
            // region "SA"; the other button maps to "UK".
            bool response = await DisplayAlert("Choose Region", "Which region will you be using bridaNia in?", "Southern Africa", "UK | Europe");
            if (response == true)
            {
                Constants.Region = "SA";
                // The terms URL is looked up by a key that carries the region suffix, so each
                // region opens its own terms.
                url = await SystemMethods.FetchSystemUrlAsync("terms_SA");
            }
            else
            {
                Constants.Region = "UK";
                url = await SystemMethods.FetchSystemUrlAsync("terms_UK");
            }
            // That page is opened with the fetched URL and can later post the "AcceptedTCS"
            // message handled in SubscribeMC.
            Navigation.PushAsync(new TermsAndConditionsPage(url) { Title = "Terms and Conditions" });
        }

        void OnDateSelected(object sender, Xamarin.Forms.DateChangedEventArgs e)
        {
        }

        void GenderPicker_OnSelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
            var picker = sender as Xamarin.Forms.Picker;
            // The picker's title mirrors the chosen item, so the selection stays visible in place
            // of the prompt.
            genderPicker.Title = picker.SelectedItem.ToString();
        }

        void GenderPicker_OnFocused(System.Object sender, FocusEventArgs e)
        {
            // On focus the title is set to "Male" until a selection changes it.
            genderPicker.Title = "Male";
        }

        async void RegisterButton_OnClicked(System.Object sender, System.EventArgs e)
        {
            // Registration is only attempted after every validation check passes.
            if (await PassesValidation()) { await AttemptRegistration(); }            
        }

        void ButtonDOB_Clicked(System.Object sender, System.EventArgs e)
        {
            dobPicker.IsOpen = true;
        }

        void DobPicker_OnFocused(System.Object sender, FocusEventArgs e)
        {

        }

        void DobPicker_OnOkButtonClicked(System.Object sender, Syncfusion.XForms.Pickers.DateChangedEventArgs e)
        {
            // After OK, the hint label shows the chosen date in short format and in black, and the
            // picker is closed explicitly.
            dobHint.Text = dobPicker.Date.ToShortDateString();
            dobHint.TextColor = Color.Black;
            dobPicker.IsOpen = false;
        }

        void DobPicker_OnCancelButtonClicked(System.Object sender, Syncfusion.XForms.Pickers.DateChangedEventArgs e)
        {
            // Cancel only closes the picker; the hint text and the picker date are left as they
            // were.
            dobPicker.IsOpen = false;
        }

        void DobPicker_OnDateSelected(System.Object sender, Syncfusion.XForms.Pickers.DateChangedEventArgs e)
        {

        }
    }
}
