/*
 * Runs the doctor landing screen, which animates a logo and then toggles between a registration
 * panel and a login panel. Screen size and phone type are written into the shared StaticData when
 * the page appears, and the logo animation later reads the phone type to pick its offset. The
 * login and registration handlers call the REST API and save the returned user as JSON under the
 * "CurrentUser" application property. On success they hand control to the App with the key
 * "mainpageD"; on failure they show a message in the busy indicator for two seconds.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Refit;
using Xamarin.Forms;

using bridaNia.Api.Models;
using bridaNia.Services;

namespace bridaNia.Views
{
    public partial class LandingPageD : ContentPage
    {
        /// <summary>
        /// The owning App, used only to switch to "mainpageD" after a successful login or
        /// registration.
        /// </summary>
        App _app;

        public LandingPageD(App app)
        {
			InitializeComponent();
            _app = app;
            // AnimateLogo is async void, so the constructor returns at its first await and the
            // animation continues in the background.
            AnimateLogo();
        }

        protected override void OnAppearing() 
        {
            base.OnAppearing();

            // The casts truncate the page size to whole units and store them in StaticData, where
            // other code can read them.
            StaticData.screenHeight = (int)Application.Current.MainPage.Height;
            StaticData.screenWidth = (int)Application.Current.MainPage.Width;

            // Thresholds are checked from largest down: a height of 896 or more gives iPhone11,
            // 812 to 895 gives iPhoneX, and 667 falls through to the else branch.
            if (StaticData.screenHeight >= 896)
            {
                StaticData.isIphoneX = true;
                StaticData.Phone = PhoneType.iPhone11;
            }
            else if (StaticData.screenHeight >= 812)
            {
                StaticData.isIphoneX = true;
                StaticData.Phone = PhoneType.iPhoneX;
            }
            else
            {
                // Phone is not reset here, so it keeps whatever value it already held.
                StaticData.isIphoneX = false;
            }

          
        }

        private async void AnimateLogo() 
        {
            await Task.Delay(150);
            await imgLogo.ScaleTo(0.75, 600, Easing.SinIn);
            await Task.Delay(150);

            // Phone is read only after a 150 ms wait, a 600 ms scale and another 150 ms wait, not
            // at construction time.
            if (StaticData.Phone == PhoneType.iPhone11)
            {
                // The taller iPhone11 layout moves the logo 315 units up instead of 280.
                await imgLogo.TranslateTo(0, -315, 800, Easing.SinOut);
            }
            else
            {
                await imgLogo.TranslateTo(0, -280, 800, Easing.SinOut);
            }

            // Reveal the register options by default
            AnimRegisterIn();
        }


        private async void AnimRegisterIn()
        {

            // The panel is made visible before its elements grow, so the scaling can be seen. Each
            // ScaleTo is awaited, so the seven elements grow one after another at 40 ms each.
            gridLogin.IsVisible = false;
            gridRegister.IsVisible = true;

            await Task.Delay(75);
            await anim1.ScaleTo(1, 40);
            await anim2a.ScaleTo(1, 40);
            await anim2.ScaleTo(1, 40);
            await anim3.ScaleTo(1, 40);
            await anim4.ScaleTo(1, 40);
            await btnRegisterNewUser.ScaleTo(1, 40);
            await anim6.ScaleTo(1, 40);
        }

        private async void AnimRegisterOut() 
        {
            await Task.Delay(75);
            await anim6.ScaleTo(0, 30);
            await btnRegisterNewUser.ScaleTo(0, 30);
            await anim4.ScaleTo(0, 30);
            await anim3.ScaleTo(0, 30);
            await anim2.ScaleTo(0, 30);
            await anim2a.ScaleTo(1, 40);
            await anim1.ScaleTo(0, 30);
            // The panels are swapped only after the shrink sequence has finished.
            gridLogin.IsVisible = true;
            gridRegister.IsVisible = false;
        }



        private async void AnimLoginIn() 
        {

            gridLogin.IsVisible = true;
            gridRegister.IsVisible = false;

            await Task.Delay(75);
            await animl1.ScaleTo(1, 40);
            await animl2.ScaleTo(1, 40);
            await animl3.ScaleTo(1, 40);
            await animl4.ScaleTo(1, 40);
            await btnLoginUser.ScaleTo(1, 40);
            await animl6.ScaleTo(1, 40);
        }

        private async void AnimLoginOut()
        {
            await Task.Delay(75);
            await animl6.ScaleTo(0, 30);
            await btnLoginUser.ScaleTo(0, 30);
            await animl4.ScaleTo(0, 30);
            await animl3.ScaleTo(0, 30);
            await animl2.ScaleTo(0, 30);
            await animl1.ScaleTo(0, 30);
            gridLogin.IsVisible = false;
            gridRegister.IsVisible = true;
        }

        private async void SwitchToLogin() 
        {
            // Neither call is awaited, and each returns at its first await, so both animation
            // sequences run interleaved on the UI thread.
            AnimRegisterOut();
            AnimLoginIn();
        }

        private async void SwitchToRegister()
        {
            AnimLoginOut();
            AnimRegisterIn();
        }




        //-----EVENT HANDLERS-----\\\
        private async void OnGotoLoginButtonClicked(object sender, EventArgs args)
        {
            SwitchToLogin();
        }

        private async void OnGotoRegistrationButtonClicked(object sender, EventArgs args)
        {
            SwitchToRegister();
        }



        // login attempt
        private async void OnProcessLoginBtn_Clicked(object sender, EventArgs args)
        {
            AttemptLogin();
        }
        private async void AttemptLogin()
        { 

            busyindicator.Title = "Processing Login";
            busyindicator.IsBusy = true;


            // A Refit client for IRefitApi is built against Constants.ApiUrl on every attempt.
            var apiService = RestService.For<IRefitApi>(Constants.ApiUrl);

            // The email is lowercased, and stays null if the entry is empty. The login is always
            // sent as a Doctor login.
            var request = new DtoLoginRequest
            {
                Email = entryLoginEmail.Text?.ToLower(),
                Pwd = entryLoginPassword.Text,
                LoginType = LoginType.Doctor
            };

            User dbUser = new User();

            try
            {
                dbUser = await apiService.LoginUser(request);

                //Store the current user as a property
                Application.Current.Properties["CurrentUser"] = JsonConvert.SerializeObject(dbUser);
                // SavePropertiesAsync persists the Properties dictionary so the stored user is
                // kept across restarts.
                await Application.Current.SavePropertiesAsync();


                busyindicator.Title = "Updating Status";
                await Task.Delay(1000);


                _app.SwitchToPage("mainpageD");
            }
            catch (Exception ex)
            {
                // Any failure, including a rejected login, shows this generic text for two seconds
                // before hiding the indicator.
                busyindicator.Title = "An error occurred, please try again";
                await Task.Delay(2000);
                busyindicator.IsBusy = false;
            }
        }


        // register new user
        private void btnRegisterNewUser_Clicked(object sender, EventArgs e)
        {
            AttemptRegistration();
        }

        private async void AttemptRegistration() 
        {
            busyindicator.Title = "Registering New Account";
            busyindicator.IsBusy = true;

            var apiService = RestService.For<IRefitApi>(Constants.ApiUrl);

            User user = new User();
            user.Email = entryRegistrationEmail.Text?.ToLower();
            user.Name = entryRegistrationName.Text;
            user.Surname = entryRegistrationSurname.Text;
            user.Pwd = entryRegistrationPassword.Text;
            // A new account is sent with a Guest role, a single None permission, the current UTC
            // time for both timestamps and a fresh GUID.
            user.PrimaryRole = new UserRole
            {
                Description = "Guest User",
                Role = bridaNia.Api.Models.Role.Guest,
                Permissions = new List<AccessPermissions>
                {
                    AccessPermissions.None
                },
                DtUtcAdded = DateTime.UtcNow,
                DtUtcLastUpdated = DateTime.UtcNow,
                GUID = Guid.NewGuid().ToString()
            };
            user.CurrentStatus = OnlineStatus.Offline;


            try
            {
                // A null result is treated as a failed registration and handled in the else
                // branch.
                user = await ApiService.RegisterUser(user);
                if (user != null)
                {
                    busyindicator.Title = "Registration Completed";


                    //Store the current user as a property
                    Application.Current.Properties["CurrentUser"] = JsonConvert.SerializeObject(user);
                    await Application.Current.SavePropertiesAsync();

                    busyindicator.Title = "Updating Status";
                    await Task.Delay(1000);


                    _app.SwitchToPage("mainpageD");

                    busyindicator.IsBusy = false;

                }
                else
                {
                    busyindicator.Title = "Error: Unable to register this user";
                    await Task.Delay(2000);
                    busyindicator.IsBusy = false;
                }
            }
            catch (ApiException apiex)
            {
                // ApiException is caught before the general Exception handler so the response body
                // from the server can be shown as the indicator title.
                var statusCode = apiex.StatusCode;
                var content = apiex.Content;

                busyindicator.Title = content;
                await Task.Delay(2000);
                busyindicator.IsBusy = false;
            }
            catch (Exception)
            {
                // Any other exception, such as a network failure, falls through to this generic
                // message.
                busyindicator.Title = "An error occurred, please try again";
                await Task.Delay(2000);
                busyindicator.IsBusy = false;
            }
        }

    }
}
