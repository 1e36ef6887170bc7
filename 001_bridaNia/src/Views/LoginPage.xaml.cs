/*
 * Signs a user in through the Refit login endpoint, keeps the returned tokens in secure storage
 * and the rest of the user record in preferences, then asks the App given to the constructor to
 * switch to a main page chosen by the user's primary role. The login button drives AttemptLogin,
 * which shows the busy indicator during the call. The forgot-password button opens a reset page
 * for the current platform, prefilled with the lowercased email.
 */
using System.Threading.Tasks;
using bridaNia.Api.Models;
using bridaNia.Helpers;
using Newtonsoft.Json;
using Refit;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DeviceInfo = Xamarin.Essentials.DeviceInfo;

namespace bridaNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// App instance whose SwitchToPage replaces the current page after a successful login.
        /// </summary>
        private readonly App _app;
        public LoginPage(App app)
        {
            InitializeComponent();
            _app = app;
        }

        private async void CheckAPI()
        {
            await SystemMethods.CheckApiUpdatePeriod();
        }

        /// <summary>
        /// Process login when the login button is clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnLoginUser_OnClicked(object sender, System.EventArgs e)
        {
            AttemptLogin();
        }

        /// <summary>
        /// Handle service checks and attempt user login
        /// </summary>
        private async void AttemptLogin()
        {
            busyindicator.Title = "Processing Login";
            busyindicator.IsBusy = true;
            Logger.DebugMsg("Processing Login");
       
            var refitApi = RestService.For<IRefitApi>(Constants.ApiUrl);
            var request = new DtoLoginRequest
            {
                Email = (entryLoginEmail.Text ?? "").ToLower().Replace(" ", ""),
                Pwd = entryLoginPassword.Text,
                LoginType = LoginType.STANDARD,
                MobilePlatform = "iOS"
            };
            try
            {
                var response = await refitApi.LoginUser(request);

                /* ACCESSS TOKEN */
                await SecureStorage.SetAsync("accessToken", response.AccessToken);
                await SecureStorage.SetAsync("refreshToken", response.RefreshToken);
                // The tokens are blanked after being stored, so the JSON printed, logged and saved
                // below carries no token values.
                response.AccessToken = "";
                response.RefreshToken = "";

                System.Console.WriteLine($"===JSON:{JsonConvert.SerializeObject(response)}");
                Logger.DebugMsg($"===JSON LOGIN RESPONSE:{JsonConvert.SerializeObject(response)}");

                Preferences.Set("CurrentUser", JsonConvert.SerializeObject(response));
                Preferences.Set("CurrentUserUUID", response.UUID);
                Constants.Region = response.Region;


                // ENGAGEMENT users go to MainPageD; every other role goes to MainPage.
                if (response.PrimaryRole.Role == Role.ENGAGEMENT)
                {
                    Logger.DebugMsg("Login Switch to MainPageD()");
                    _app.SwitchToPage("MainPageD");
                }
                else
                {
                    Logger.DebugMsg("Login Switch to MainPage()");
                    _app.SwitchToPage("MainPage");

                }
              
            }
            catch (System.Exception ex)
            {
                // On any failure the error title stays visible for two seconds before the
                // indicator hides; on success the indicator is never reset, as the page is
                // switched away.
                Logger.Exception(ex, "AttemptLogin()");
                busyindicator.Title = "An error occurred, please try again";
                await Task.Delay(2000);
                busyindicator.IsBusy = false;

            }
        }

        private void ForgotPassword_Button_Clicked(object sender, System.EventArgs e)
        {
            // Unlike the login email, this one is lowercased but keeps its spaces.
            if (DeviceInfo.Platform == DevicePlatform.iOS)
                Navigation.PushAsync(new ResetPasswordPage((entryLoginEmail.Text ?? "").ToLower()));
            else
                Navigation.PushAsync(new ResetPasswordPageAndroid((entryLoginEmail.Text ?? "").ToLower()));
        }



    }
}
