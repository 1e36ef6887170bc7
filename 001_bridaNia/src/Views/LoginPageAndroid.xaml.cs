/*
 * Android login page that sends the typed email and password to the API, keeps the returned tokens
 * in secure storage and the rest of the login response in preferences, then asks the App to show a
 * doctor or general main page by role. A busy indicator covers the page while the login call runs.
 * If the login fails, it shows an error for two seconds and then hides.
 */
using System;
using System.Threading.Tasks;
using Refit;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Constants = bridaNia.Constants;
using Newtonsoft.Json;

namespace bridaNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPageAndroid : ContentPage
    {
        /// <summary>
        /// Supplied by the constructor; used only to switch pages after a successful login.
        /// </summary>
        App _app;

        public LoginPageAndroid(App app)
        {
            InitializeComponent();
            _app = app;
        }
        private async void CheckAPI()
        {
            await Helpers.SystemMethods.CheckApiUpdatePeriod();
        }
        void BtnLoginUser_OnClicked(object sender, EventArgs e)
        {
            AttemptLogin();
        }
        /// <summary>
        /// async void: exceptions from building the request are not caught below; only the login
        /// call and what follows are.
        /// </summary>
        async void AttemptLogin()
        {
            this.busyindicator.Title = "Processing Login";
            this.busyindicator.IsBusy = true;
            var _authApi = RestService.For<IRefitApi>(Constants.ApiUrl);
            var user = new Api.Models.DtoLoginRequest()
            {
                Email = (this.entryLoginEmail.Text ?? "").ToLower().Replace(" ",""),
                Pwd = this.entryLoginPassword.Text,
                LoginType = Api.Models.LoginType.PasswordLogin,
                MobilePlatform = "Android"
            };
            try
            {
                var response = await _authApi.LoginUser(user);
                await SecureStorage.SetAsync("accessToken", response.AccessToken);
                await SecureStorage.SetAsync("refreshToken", response.RefreshToken);
                // Tokens are blanked after they are saved to secure storage, so the CurrentUser
                // JSON in preferences holds empty token fields.
                response.AccessToken = "";
                response.RefreshToken = "";
                Preferences.Set("CurrentUser", JsonConvert.SerializeObject(response));
                Preferences.Set("CurrentUserUUID", response.UUID);
                Constants.Region = response.Region;
                await Task.Delay(200);

                // Only a primary role of Doctor opens "MainPageD"; every other role opens
                // "MainPage".
                if (response.PrimaryRole.Role == Api.Models.Role.Doctor)
                {
                    _app.SwitchToPage("MainPageD");
                }
                else
                {
                    _app.SwitchToPage("MainPage");
                }                
            }
            catch (Exception)
            {
                // The indicator stays busy while this message shows, then hides after two seconds.
                this.busyindicator.Title = "An error occurred, please try again";
                await Task.Delay(2000);
                this.busyindicator.IsBusy = false;
            }
        }
        void ForgotPassword_Button_Clicked(object sender, EventArgs e)
        {
            // The email is lowercased but, unlike in AttemptLogin, its spaces are kept.
            Navigation.PushAsync(new ResetPasswordPageAndroid((this.entryLoginEmail.Text ?? "").ToLower()));
        }
    }
}
