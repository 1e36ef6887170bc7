/*
 * Serves as a doctor's menu page that turns taps into MessagingCenter messages ("SetOnlineStatus",
 * "EditProfile", "Appointment", "Logout") for subscribers elsewhere to act on. The constructor
 * wires these taps, subscribes to avatar-change messages and fills the version label. Each time
 * the page appears it shows the doctor's name and reloads the avatar. The avatar comes from a
 * local file, which is downloaded first if it is missing.
 */
using Plugin.FirebasePushNotification;
using System;
using System.IO;
using bridaNia.Api.Models;
using bridaNia.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bridaNia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainMenuPageD : ContentPage
    {
        public MainMenuPageD()
        {
            // This must run first, because the later calls use the named XAML elements it creates.
            InitializeComponent();
            InitGR();
            SubscribeMC();
            SetVersionLabel();
        }

        private async void SetVersionLabel()
        {
            LabelVersion.Text = $"bridaNia Version {VersionTracking.CurrentVersion}";

            // Any API URL not containing "prod" (case-insensitive) is labelled UAT, e.g. a test
            // URL gives "bridaNia Version 1.2 (UAT)".
            if (!Constants.ApiUrl.ToLower().Contains("prod"))
                LabelVersion.Text += " (UAT)";

            // The suffixes stack, e.g. "bridaNia Version 1.2 (UAT) Lite".
            if (Constants.Lite)
                LabelVersion.Text += " Lite";
        }

        private async void SubscribeMC()
        {
            // Subscriptions are keyed by sender type, so only these two message sources trigger a
            // reload.
            MessagingCenter.Subscribe<Views.Patient.Popups.SetProfileImagePopup>(this, "AvatarUpdated", (sender) =>
            {
                LoadProfileImage();
            });

            MessagingCenter.Subscribe<DrDashboardPage>(this, "UserProfileImageChanged", (sender) =>
            {
                LoadProfileImage();
            });
        }

        private async void LoadProfileImage()
        {
            User user = await UserMethods.GetCurrentUserAsync();

            // An avatar value containing "default" in any case shows the bundled image instead of
            // a download.
            if (user.Avatar.ToLower().Contains("default"))
            {
                imageProfileBackground.Source = "defaultavatar.png";
            }
            else
            {
                AzureProfileStorage _azureProfileStorage = new AzureProfileStorage();

                // The local copy is keyed by file name alone, e.g. avatar ".../abc.png" maps to
                // LocalApplicationData/abc.png; if that file exists, it is reused without
                // downloading.
                string fileNameI = Path.GetFileName(user.Avatar);
                string destinationFileI = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), fileNameI);
                if (!File.Exists(destinationFileI))
                    await _azureProfileStorage.DownloadProfileImageToFile(user.Avatar, await UserMethods.GetUserUUIDAsync());

                imageProfileBackground.Source = destinationFileI;
            }
        }

        private async void InitGR()
        {
            var onlineStatusTap = new TapGestureRecognizer();
            {
                onlineStatusTap.Tapped += (object sender, EventArgs e) =>
                {
                    MessagingCenter.Send(this, "SetOnlineStatus");
                };
            };
            menuStatus.GestureRecognizers.Add(onlineStatusTap);


            var editProfileTap = new TapGestureRecognizer();
            {
                editProfileTap.Tapped += (object sender, EventArgs e) =>
                {
                    MessagingCenter.Send(this, "EditProfile");
                };
            };
            imageProfileBackground.GestureRecognizers.Add(editProfileTap);
            // One recognizer is shared by three views, so tapping the picture, name or hint sends
            // the same message.
            lblName.GestureRecognizers.Add(editProfileTap);
            lblTapToEdit.GestureRecognizers.Add(editProfileTap);

            var appointmentTap = new TapGestureRecognizer();
            {
                appointmentTap.Tapped += (object sender, EventArgs e) =>
                {
                    MessagingCenter.Send(this, "Appointment");
                };
            };
            menuAppointment.GestureRecognizers.Add(appointmentTap);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            User currentUser = UserMethods.GetCurrentUser();
            // For example, Name "anna" and Surname "lee" give "DR. ANNA LEE".
            lblName.Text = "DR. " + currentUser.Name.ToUpper() + " " + currentUser.Surname.ToUpper();
            // This call is not awaited, so the image can appear after the page is already visible.
            LoadProfileImage();
        }

        private void OnLogout_Clicked(object sender, EventArgs e)
        {
            MessagingCenter.Send(this, "Logout");
        }
    }
}
