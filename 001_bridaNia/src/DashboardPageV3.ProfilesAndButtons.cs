/*
 * Handles the dashboard's button taps and its profile switcher. InitSubProfiles builds the
 * switcher list in a fixed order: the primary user first, then each stored sub-profile with its
 * avatar resolved to a locally cached file, then a "NEW" placeholder that LvProfiles_OnItemTapped
 * uses to open the profile editor. Tapping a real profile sets SelectedSubProfile and refreshes
 * the last test status behind a short scale animation. BusyTR swaps the notifications button for a
 * top-right busy indicator. The _busyCancellingTest flag keeps a second cancel confirmation from
 * opening while one is already in progress.
 */
using Acr.UserDialogs;
using bridaNia.Api;
using bridaNia.Api.Models;
using bridaNia.Helpers;
using bridaNia.Views;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.FirebasePushNotification;
using Syncfusion.ListView.XForms;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bridaNia
{
    public partial class DashboardPageV3 : ContentPage
    {
        #region $Buttons

        private async void ButtonVideoConsultation_OnClicked(object sender, EventArgs e)
        {
            // BusyTR is async void and is not awaited, so the indicator appears after its own 50
            // ms delay while this handler carries on.
            BusyTR(true);
            await Task.Delay(200);

            Button btn = (Button)sender;
            // Press feedback: the button shrinks to 95% over 20 ms, pauses, then returns to full
            // size.
            await btn.ScaleTo(0.95, 20, Easing.CubicOut);
            await Task.Delay(20);
            await btn.ScaleTo(1, 20, Easing.CubicOut);
            await Task.Delay(100);

            await OpenVideoConsultationAsync("Video Consultation");
            await Task.Delay(100);
            BusyTR(false);
        }

        private void ButtonNotifications_OnClicked(object sender, EventArgs e)
        {
            DisplayAlert("Notifications",
                "You don't currently have any notifications.", "Close");
        }

        #endregion

        #region $SubProfiles

        /// <summary>
        /// Returns false if anything in the body throws, such as a null Avatar reaching ToLower. In
        /// that case the heading is hidden and the list source is left unchanged.
        /// </summary>
        private async Task<bool> InitSubProfiles()
        {
            await Task.Delay(50);
            try
            {
                User currentUser = UserMethods.GetCurrentUser();

                Console.WriteLine("InitSubProfiles() MainAvatar:" + currentUser.Avatar);

                List<SubProfile> subProfiles = new List<SubProfile>();

                SubProfile newSP = new SubProfile();
                newSP.ProfileType = ProfileType.PrimaryUser;
                newSP.Name = currentUser.Name;
                newSP.Surname = currentUser.Surname;
                newSP.Gender = currentUser.Gender;
                newSP.DateOfBirth = currentUser.DateOfBirth;
                newSP.Avatar = currentUser.Avatar;
                Console.WriteLine("Main User Avatar: " + newSP.Avatar);
                // An empty avatar, or any avatar containing "default" in any letter case, maps to
                // the bundled defaultavatar.png.
                if(newSP.Avatar == "" || newSP.Avatar.ToLower().Contains("default"))
                {
                    newSP.Avatar = "defaultavatar.png";
                }
                newSP.UUID = currentUser.UUID;
                subProfiles.Add(newSP);
                Console.WriteLine("MainUser Added to Subprofiles as: " + JsonConvert.SerializeObject(newSP));
                foreach (var sub in currentUser.SubProfiles)
                {
                    // Marks each item yielded by currentUser.SubProfiles and rewrites its Avatar
                    // in place before adding it to the list.
                    sub.ProfileType = ProfileType.SubProfile;

                    if (sub.Avatar == "" || sub.Avatar.ToLower().Contains("default"))
                    {
                        sub.Avatar = "defaultavatar.png";
                        
                    } else
                    {   
                        // Only the file name of the stored avatar is kept, and it is cached under
                        // LocalApplicationData. For example, ".../abc.jpg" becomes
                        // "<LocalApplicationData>/abc.jpg".
                        String fileName = System.IO.Path.GetFileName(sub.Avatar);
                        string pathToNewLocation = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), fileName);
                        if (File.Exists(pathToNewLocation))
                        {
                            sub.Avatar = pathToNewLocation;
                        }
                        else
                        {
                            // When the file is not cached yet, it is downloaded by avatar and
                            // UUID, and Avatar then points at the cache path once the awaited call
                            // returns.
                            AzureProfileStorage profileStorage = new AzureProfileStorage();
                            await profileStorage.DownloadProfileImageToFile(sub.Avatar, sub.UUID);
                            sub.Avatar = pathToNewLocation;
                        }
                    }

                    subProfiles.Add(sub);
                }

                // The placeholder goes last and is recognised only by its Name "NEW". A real
                // profile with that name would also open the editor when tapped.
                SubProfile addProfile = new SubProfile();
                addProfile.Name = "NEW";
                addProfile.Avatar = "ImgSquarePlus.png";
                subProfiles.Add(addProfile);

                lvProfiles.ItemsSource = null;
                lvProfiles.ItemsSource = subProfiles;

                lblSubProfilesHeading.IsVisible = true;

                Console.WriteLine("---------------");
                Console.WriteLine("---------------");
                Console.WriteLine("---------------");
                foreach(SubProfile sp in subProfiles)
                {
                    Console.WriteLine(sp.Name + "  " + sp.Avatar);
                }
                Console.WriteLine("---------------");
                Console.WriteLine("---------------");
                Console.WriteLine("---------------");

                return true;
            }catch(Exception)
            {
                // Hiding the heading is the only visible sign that the list could not be built.
                lblSubProfilesHeading.IsVisible = false;
                return false;
            }
        }

        private async void LvProfiles_OnItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            SubProfile item = (SubProfile)e.ItemData;
            Console.WriteLine(JsonConvert.SerializeObject(item));

            // The "NEW" placeholder opens the editor and skips the avatar swap.
            if (item.Name == "NEW")
            {
                OpenEditProfilePage();
            } else
            {
                try
                {
                    // The log call is wrapped in try/catch, so a failure while serialising or
                    // logging cannot stop the profile switch.
                    Logger.DebugMsg("SubProfileTapped:" + JsonConvert.SerializeObject(item));
                }catch(Exception)
                {

                }
                // The avatar shrinks to 90% and the name/status block collapses before the switch.
                // Both are scaled back to full size afterwards.
                await circleImageAvatar.ScaleTo(0.9, 50, Easing.CubicIn);
                await slNameAndStatus.ScaleTo(0, 50, Easing.CubicIn);

                // The check here is case-sensitive. Avatars from InitSubProfiles that meant
                // "default" were already rewritten to defaultavatar.png.
                if (item.Avatar.Contains("default"))
                    {
                        circleImageAvatar.Source = "defaultavatar.png";
                        SelectedSubProfile = item;
                        ShowLastTestStatusForUser();
                    
                    } else
                    {
                        circleImageAvatar.Source = item.Avatar;
                        Console.WriteLine("------- Switching profile image to " + item.Avatar);

                        SelectedSubProfile = item;
                        ShowLastTestStatusForUser();
                       
                    }

                    await slNameAndStatus.ScaleTo(1, 100, Easing.CubicOut);
                    await circleImageAvatar.ScaleTo(1, 100, Easing.CubicOut);

            }
            // Selection is cleared after every tap, whether on the placeholder or a profile.
            lvProfiles.SelectedItems.Clear();
        }
        #endregion

        private async void DashButtonTestsToGo_OnClicked(object sender, EventArgs e)
        {
            BusyTR(true);
            var navigation = Navigation;
            // The URL is looked up by the key "tests2go_url" before the browser page opens.
            var url = await SystemMethods.FetchSystemUrlAsync("tests2go_url");
            // The returned push task is discarded, so the handler does not wait for navigation to
            // finish.
            _ = navigation.PushAsync(new BrowserPage("Tests2Go", url));
        }

        private async void DashButtonQuateBexInfo_OnClicked(object sender, EventArgs e)
        {
            var navigation = Navigation;
            var url = await SystemMethods.FetchSystemUrlAsync("info_url");
            _ = navigation.PushAsync(new BrowserPage("Information", url));
        }

        private async void TestVideoButton_OnClicked(object sender, EventArgs e)
        {
            Logger.DebugMsg("Testing Video Button Clicked");
        }

        private void ButtonCloseTestInProgress_OnClicked(object sender, EventArgs e)
        {
            CancelTestConfirmation();
        }

        private async void CancelTestConfirmation()
        {
            // The flag is set before the dialog is awaited and reset on either answer, so repeated
            // taps while the dialog or cancel is running are ignored.
            if (!_busyCancellingTest)
            {
                _busyCancellingTest = true;
                var answer = await DisplayAlert("Are you you sure?",
                "All progress in the current test will be cancelled and the test will need to be restarted.", "Yes, Cancel", "Continue Test");
                if (answer)
                {
                    UserDialogs.Instance.ShowLoading("Cancelling Test");
                    await Task.Delay(1000);
                    // The stored test is removed before SetTestingConfiguration runs, so the
                    // configuration is applied with no "CurrentSelfTest" preference present.
                    Preferences.Remove("CurrentSelfTest");
                    // The loading overlay reuses the same dialog and changes its text, so the
                    // whole cancel shows for about two seconds.
                    UserDialogs.Instance.ShowLoading("Test Cancelled");
                    SetTestingConfiguration();
                    await Task.Delay(1000);
                    UserDialogs.Instance.HideLoading();
                    _busyCancellingTest = false;
                }
                else
                {
                    _busyCancellingTest = false;
                }
            }
        }

        /// <summary>
        /// Callers cannot await this method. Showing waits 50 ms and hiding waits 200 ms, so true
        /// followed at once by false shows the indicator at 50 ms and hides it at 200 ms.
        /// </summary>
        private async void BusyTR(bool active)
        {
            if (active)
            {
                await Task.Delay(50);
                busyindicatorTopRight.IsBusy = true;
                busyindicatorTopRight.IsVisible = true;

                ButtonNotifications.IsVisible = false;
            } else
            {
                await Task.Delay(200);
                busyindicatorTopRight.IsBusy = false;
                busyindicatorTopRight.IsVisible = false;

                ButtonNotifications.IsVisible = true;
            }
        }
    }
}
