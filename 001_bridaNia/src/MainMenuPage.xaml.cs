/*
 * Builds the app's main menu page. It shows the signed-in user's name, cached avatar and version
 * label, and shows or hides menu entries by the Lite build flag and the user's region. Menu taps
 * and buttons do not navigate themselves: each sends a MessagingCenter message, with this page as
 * sender and a string key, for some subscriber to act on. The page also subscribes to messages
 * from the dashboard and profile-editing pages so it can refresh its scanner entry, avatar and
 * name. The async void setup methods run their awaited parts after the constructor returns, so
 * menu visibility can keep changing after the page is built.
 */
using System;
using System.IO;
using System.Linq;
using bridaNia.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;
using Xamarin.Forms.Xaml;
using bridaNia.Api;
using bridaNia.Api.Models;
using ImageCircle.Forms.Plugin.Abstractions;

namespace bridaNia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainMenuPage : ContentPage
    {
        public MainMenuPage()
        {
            // Must run first, because it creates the named XAML elements (lblName, the menu
            // entries and others) that every later call reads or changes.
            InitializeComponent();
            SetAvatar();
            InitGR();
            SubscribeMC();
            SetMenuOptions();
            SetVersionLabel();
            SetSubProfileCount();
            // Runs last but finishes after its await, so its region rules override any visibility
            // set synchronously by SetMenuOptions.
            UpdateMenuItemsForRegion();
        }
        
        async void SetAvatar()
        {
            var user = await UserMethods.GetCurrentUserAsync();
            lblName.Text = user.Name.ToUpper() + " " + user.Surname.ToUpper();

            // Only the file-name part of the stored avatar path is used, so "images/abc.png" is
            // looked up as "abc.png" in the local application data folder.
            var avatarFileName = Path.GetFileName(user.Avatar);
            string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            var file = Path.Combine(localAppData, avatarFileName);
            // If no cached file exists, the image source is left unchanged, keeping the XAML
            // default or a previously set avatar.
            if(File.Exists(file))
                circleImageAvatar.Source = file;
        }

        async void SetMenuOptions()
        {
            // In Lite builds the Documents entry is shown in place of the scanner. Otherwise
            // visibility stays as the XAML defines it.
            if (Constants.Lite)
            {
                //Documents
                menuScanner.IsVisible = false;
                menuDocuments.IsVisible = true;

            }
        }

        async void SetVersionLabel()
        {
            // Plain assignment rather than append, so the text starts fresh before the tags below
            // are added.
            LabelVersion.Text = $"bridaNia Version {VersionTracking.CurrentVersion}";
            // Any API URL without "prod" (case-insensitive) gets the test-build tag. Tags stack in
            // this order, e.g. "bridaNia Version 1.2 (UAT) Lite".
            if (!Constants.ApiUrl.ToLower().Contains("prod"))
            {
                LabelVersion.Text += " (UAT)";
            }
            if(Constants.Lite)
            {
                LabelVersion.Text += " Lite";
            }

        }

        async void SetSubProfileCount()
        {
            
        }

        async void SubscribeMC()
        {
            //Show GateKeeper Scanner.
            MessagingCenter.Subscribe<DashboardPageV3> (this, "EnableGatekeeper", (sender) => {
                // The view is changed through the main thread because the message may be published
                // from another thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    //Only enable for full version.
                    if (!Constants.Lite)
                    {
                        menuScanner.IsVisible = true;
                    }
                });
                
            });

            //Update user profile image if changed.
            MessagingCenter.Subscribe<DashboardPageV3>(this, "UserProfileImageChanged", (sender) => {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Calls SetAvatar again, which looks up the cached file under the user's
                    // current avatar name.
                    SetAvatar();
                });
            });

            //UPDATE USER NAME IF CHANGED.
            MessagingCenter.Subscribe<EditProfilePage> (this, "UserProfileUpdated", (sender) => {
                // Uses the synchronous user lookup and sets the label the same way as OnAppearing.
                var user = UserMethods.GetCurrentUser();
                lblName.Text = user.Name.ToUpper() + " " + user.Surname.ToUpper();
            });
            MessagingCenter.Subscribe<EditProfilePageAndroid> (this, "UserProfileUpdated", (sender) => {
                var user = UserMethods.GetCurrentUser();
                lblName.Text = user.Name.ToUpper() + " " + user.Surname.ToUpper();
            });
        }

        async void UpdateMenuItemsForRegion()
        {
            var user = await UserMethods.GetCurrentUserAsync();
            // Constants.Region is static state shared with the rest of the app, and this line
            // overwrites it with the current user's region each time a menu page is built.
            Constants.Region = user.Region;
            // For "UK", Information is hidden, and in Lite builds Bookings and Self Testing are
            // shown. For "SA", Tests To Go, Bookings and Self Testing are hidden. Any other region
            // keeps the visibility set earlier.
            if(Constants.Region == "UK")
            {
                menuInformation.IsVisible = false;
                if (Constants.Lite)
                {
                    menuBookings.IsVisible = true;
                    menuSelfTesting.IsVisible = true;
                }
            }else if(Constants.Region == "SA")
            {
                menuTestsToGo.IsVisible = false;
                menuBookings.IsVisible = false;
                menuSelfTesting.IsVisible = false;
            }
        }

        /// <summary>
        /// Each Tapped handler only sends a keyed message. The key string is the sole link to its
        /// subscriber, so changing a key here stops that subscriber from receiving it.
        /// </summary>
        private async void InitGR()
        {
            //SelfTest.
            TapGestureRecognizer recognizerSelfTest = new TapGestureRecognizer();
            recognizerSelfTest.Tapped += (object sender, EventArgs e) =>
            {
                MessagingCenter.Send<MainMenuPage>(this, "RecordVideo");
            };


            //Edit Profile.
            TapGestureRecognizer recognizerEditProfile = new TapGestureRecognizer();
            recognizerEditProfile.Tapped += (object sender, EventArgs e) => {
                MessagingCenter.Send<MainMenuPage>(this, "EditProfile");
            };
            
            //Bookings.
            TapGestureRecognizer recognizerBookings = new TapGestureRecognizer();
            recognizerBookings.Tapped += (object sender, EventArgs e) => {
                MessagingCenter.Send<MainMenuPage>(this, "Bookings");
            };
            // Adding the recognizer to the view is what makes the menu entry respond to taps.
            menuBookings.GestureRecognizers.Add(recognizerBookings);
            
            //Information.
            TapGestureRecognizer recognizerInformation = new TapGestureRecognizer();
            recognizerInformation.Tapped += (object sender, EventArgs e) => {
                MessagingCenter.Send<MainMenuPage>(this, "Information");
            };
            menuInformation.GestureRecognizers.Add(recognizerInformation);
            
            //Tests To Go
            TapGestureRecognizer recognizerTests2Go = new TapGestureRecognizer();
            recognizerTests2Go.Tapped += (object sender, EventArgs e) => {
                MessagingCenter.Send<MainMenuPage>(this, "Tests2Go");
            };
            menuTestsToGo.GestureRecognizers.Add(recognizerTests2Go);

            //Documents
            TapGestureRecognizer recognizerDocs = new TapGestureRecognizer();
            recognizerDocs.Tapped += (object sender, EventArgs e) => {
                MessagingCenter.Send<MainMenuPage>(this, "ViewDocuments");
            };
            menuDocuments.GestureRecognizers.Add(recognizerDocs);

            //Self Testing
            TapGestureRecognizer recognizerSelfTesting = new TapGestureRecognizer();
            recognizerSelfTesting.Tapped += (object sender, EventArgs e) => {
                MessagingCenter.Send<MainMenuPage>(this, "SelfTestTapped");
            };
            menuSelfTesting.GestureRecognizers.Add(recognizerSelfTesting);

            //Scanner (GateKeeper)
            TapGestureRecognizer recognizerScanner = new TapGestureRecognizer();
            recognizerScanner.Tapped += (object sender, EventArgs e) => {
                MessagingCenter.Send<MainMenuPage>(this, "OpenScanner");
            };
            menuScanner.GestureRecognizers.Add(recognizerScanner);

            //VerifyKit
            TapGestureRecognizer recognizerVerify = new TapGestureRecognizer();
            recognizerVerify.Tapped += (object sender, EventArgs e) =>
            {
                MessagingCenter.Send<MainMenuPage>(this, "VerifyKit");
            };
            //Emergency Call
            TapGestureRecognizer recognizerEmergency = new TapGestureRecognizer();
            recognizerEmergency.Tapped += (object sender, EventArgs e) => {
                MessagingCenter.Send<MainMenuPage>(this, "Emergency");
            };

            //Membership
            TapGestureRecognizer recognizerMembership = new TapGestureRecognizer();
            recognizerMembership.Tapped += (object sender, EventArgs e) => {
                MessagingCenter.Send<MainMenuPage>(this, "Membership");
            };

            //Payments
            TapGestureRecognizer recognizeraddEditPayment = new TapGestureRecognizer();
            recognizeraddEditPayment.Tapped += (object sender, EventArgs e) => {
                MessagingCenter.Send<MainMenuPage>(this, "AddEditPayment");
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The name is re-read on every appearance, so edits made while the page was hidden
            // show up when the user returns.
            var user = UserMethods.GetCurrentUser();
            lblName.Text = user.Name.ToUpper() + " " + user.Surname.ToUpper();

            // The height comes from the app's main page rather than this page, and the cast to int
            // drops any fraction. For example, 811.9 is stored as 811.
            StaticData.screenHeight = (int) Application.Current.MainPage.Height;

            // The flag is recomputed on every appearance. A height of 812 or more sets it true
            // (for example, 812 gives true and 736 gives false).
            if (StaticData.screenHeight >= 812)
            {
                StaticData.isIphoneX = true;
            }
            else
            {
                StaticData.isIphoneX = false;
            }
        }

        /* Event handler for the Logout button. */
        void OnLogout_Clicked(object sender, EventArgs e)
        {
            // Logout is handled entirely by whichever code subscribes to the "Logout" key from
            // MainMenuPage.
            MessagingCenter.Send<MainMenuPage>(this, "Logout");
        }

        /// <summary>
        /// Sends the same "EditProfile" key as the tap handler in InitGR, so every route to profile
        /// editing reaches the same subscriber.
        /// </summary>
        void ButtonShowProfile_OnClicked(object sender, EventArgs e)
        {
            //EDIT PROFILE.
            MessagingCenter.Send<MainMenuPage>(this, "EditProfile");
        }

        private void TapGestureRecognizer_EditProfile_OnTapped(object sender, EventArgs e)
        {
            //EDIT PROFILE.
            MessagingCenter.Send<MainMenuPage>(this, "EditProfile");
        }
    }
}
