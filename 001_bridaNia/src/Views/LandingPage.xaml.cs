using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bridaNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LandingPage : ContentPage
    {
        App _app;
        public LandingPage(App app)
        {
            InitializeComponent();
            _app = app;
            NavigationPage.SetHasNavigationBar(this, false);

            //Iphone 11 and Iphone 12 need a height adjustment for this page;
            string DeviceName = DeviceInfo.Model;
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                // Model identifiers are compared lowercased, so a match holds whatever the case
                // the platform reports. "iphone10,3" must match exactly, while the other families
                // match any model number.
                if (DeviceName.ToLower().Contains("iphone11") ||
                   DeviceName.ToLower() == "iphone10,3" ||
                   DeviceName.ToLower().Contains("iphone12") ||
                   DeviceName.ToLower().Contains("iphone13"))
                {
                    // Starts from the safe-area insets, then replaces every side, so only the
                    // fixed 0/15/0/35 values end up as page padding.
                    Thickness padding = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(On<Xamarin.Forms.PlatformConfiguration.iOS>());
                    padding.Left = 0;
                    padding.Right = 0;
                    padding.Top = 15;
                    padding.Bottom = 35;
                    this.Padding = padding;
                }
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            PopulateRotator();
            RequestCameraPermissions();
        }
        //Makes sure the user gets a chance to turn on camera permissions if they wish
        async void RequestCameraPermissions()
        {
            try
            {
                // The result is not checked and any exception is swallowed. Denial or failure
                // leaves the page usable, and the request runs again each time the page appears.
                var permissionResponse = await Permissions.RequestAsync<Permissions.Camera>();
            }
            catch (Exception)
            {
            }
        }

        //Sets up the intro image for the current platform
        public async void PopulateRotator()
        {
            SetScreenBasedOnHeight();
        }

        //Sets the intro image on the Main Page View depending on the platform and edition
        private async void SetScreenBasedOnHeight()
        {
            // Yields briefly before touching ImageIntro so the image and button changes run after
            // the page has started appearing rather than inside OnAppearing.
            await Task.Delay(50);

            if (Device.RuntimePlatform == "iOS")
            {
                // Hiding then showing the image around the source change makes the new iOS picture
                // take the place of the XAML default.
                ImageIntro.IsVisible = false;
                ImageIntro.Source = "imgIntro1.png";
                ImageIntro.IsVisible = true;
            }
            else
            {
                // The lite edition also hides the gatekeeper scanner button. Non-lite Android
                // keeps the XAML image.
                if (Constants.Lite)
                {
                    ImageIntro.Source = "GroupScreensAndroid.png";
                    ImageIntro.Margin = new Thickness(10, 10, 10, 10);
                    buttonGateKeeper.IsVisible = false;
                }
                ImageIntro.IsVisible = true;
            }
        }

        //On Click of the login Image Button, go to the Login Page.
        private void LoginImageButton_OnClicked(object sender, EventArgs e)
        {
            // The "LastSelfTest" preference is cleared before both login and registration, so
            // neither screen starts with a value left from an earlier session.
            Preferences.Remove("LastSelfTest");
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                Navigation.PushAsync(new LoginPage(_app));
            }
            else
            {
                Navigation.PushAsync(new LoginPageAndroid(_app));
            }
        }

        //On Click of the register Image Button, go to the Register Page.
        private void RegisterImageButton_OnClicked(object sender, EventArgs e)
        {
            Preferences.Remove("LastSelfTest");
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                Navigation.PushAsync(new RegistrationPage(_app));
            }
            else
            {
                Navigation.PushAsync(new RegistrationPageAndroid(_app));
            }

        }

        //On Click of the Gatekeeper Image Button, go to the gatekeeper Page.
        private void GatekeeperImageButton_OnClicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new GatekeeperPage { Title = "GATEKEEPER SCANNER" });
        }

    }
}
