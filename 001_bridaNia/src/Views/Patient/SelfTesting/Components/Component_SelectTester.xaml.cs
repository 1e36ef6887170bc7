/*
 * Builds the list of people a self-test can be taken for and records the one the user picks. The
 * list is the signed-in user as the primary profile plus each of their sub-profiles as secondary.
 * Each profile's avatar is pointed at a local cached file, and the file is downloaded from profile
 * storage when it is missing. When a row is tapped, the choice is saved to preferences and copied
 * into the shared SelfTest, which is then stored with progress "user_selected". Finally the
 * controller is told to move to the next stage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using System.IO;
using bridaNia.Api.Models;
using bridaNia.Helpers;


namespace bridaNia.Views.Patient.SelfTesting.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Component_SelectTester : ContentView
    {
        /// <summary>
        /// Supplied by the caller; only used to advance the self-test flow once a profile is
        /// chosen.
        /// </summary>
        SelfTestController controller;

        /// <summary>
        /// Shared test object that is filled in place with the chosen profile's details.
        /// </summary>
        SelfTest selfTest;

        public Component_SelectTester(SelfTestController _controller, SelfTest _selfTest)
        {
            InitializeComponent();

            controller = _controller;

            selfTest = _selfTest;

            InitPage();
        }

        
        public async void InitPage()
        {
            // The await lets the constructor return before the profile list is built and bound.
            await Task.Delay(10);

            ViewSelectProfile_Init();

        }

        /// <summary>
        /// Puts the primary profile first, so it is always the top row, with sub-profiles following
        /// in their stored order.
        /// </summary>
        async void ViewSelectProfile_Init()
        {
            User _user = UserMethods.GetCurrentUser();

            List<SubProfile> subProfiles = new List<SubProfile>();

            SubProfile subProfile = new SubProfile();

            subProfile.ProfileType = ProfileType.primary;

            subProfile.Name = _user.Name;
            subProfile.Surname = _user.Surname;
            subProfile.Gender = _user.Gender;
            subProfile.DateOfBirth = _user.DateOfBirth;
            subProfile.PassportNumber = _user.PassportNumber;
            subProfile.Phone = _user.MobileNumber;

            // Only the first address is used; with no addresses the address fields keep their
            // defaults.
            if (_user.Addresses != null && _user.Addresses.Count > 0)
            {

                subProfile.Street = _user.Addresses.First().Street1;
                subProfile.PostalCode = _user.Addresses.First().ZipAreaCode;
                subProfile.City = _user.Addresses.First().City;
                subProfile.Country = _user.Addresses.First().Country;
                subProfile.CountryISO = _user.Addresses.First().CountryISO;

            }


            subProfile.Avatar = _user.Avatar;

            // The check ignores case, so an avatar like "Default_Avatar.png" is swapped for the
            // bundled defaultavatar.png.
            if (string.IsNullOrEmpty(subProfile.Avatar) || subProfile.Avatar.ToLower().Contains("default"))
            {
                Console.WriteLine("Main User - empty avatar");
                subProfile.Avatar = "defaultavatar.png";

            }
            else
            {
                Console.WriteLine("Main User");
                Console.WriteLine(subProfile.Avatar);

                string fileName = Path.GetFileName(subProfile.Avatar);
                // The cache path keeps only the file name, e.g. "x/y/photo.jpg" becomes
                // LocalApplicationData/photo.jpg.
                var localPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), fileName);

                bool localPathExists = System.IO.File.Exists(localPath);

                if (localPathExists == true)
                {
                    subProfile.Avatar = localPath;
                }
                else
                {
                    // Downloads under the signed-in user's UUID; afterwards Avatar is set to the
                    // cache path whatever the download did.
                    await (new AzureProfileStorage()).DownloadProfileImageToFile(subProfile.Avatar, await UserMethods.GetUserUUIDAsync());

                    subProfile.Avatar = localPath;

                }
            }

            subProfile.UUID = _user.UUID;

            subProfiles.Add(subProfile);


            // Sub-profiles are the user's own objects and are changed in place, including their
            // type and avatar path.
            foreach (SubProfile sub in _user.SubProfiles)
            {

                sub.ProfileType = ProfileType.secondary;

                if (string.IsNullOrEmpty(sub.Avatar) || sub.Avatar.ToLower().Contains("default"))
                {
                    sub.Avatar = "defaultavatar.png";

                }
                else
                {
                    Console.WriteLine(subProfile.Avatar);

                    string fileName = Path.GetFileName(sub.Avatar);
                    var localPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), fileName);

                    bool localPathExists = System.IO.File.Exists(localPath);

                    if (localPathExists == true)
                    {
                        sub.Avatar = localPath;
                    }
                    else
                    {


                        // Unlike the primary profile, each sub-profile's image is fetched with
                        // that sub-profile's own UUID.
                        await new AzureProfileStorage().DownloadProfileImageToFile(sub.Avatar, sub.UUID);

                        sub.Avatar = localPath;

                    }
                }


                subProfiles.Add(sub);

            }



            // Clearing the source first forces the list to rebind even if the same list instance
            // were reassigned.
            lvProfiles.ItemsSource = null;
            lvProfiles.ItemsSource = subProfiles;

        }


        void LvProfiles_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Setting SelectedItem to null below raises this event again, and this guard ends that
            // second call.
            if (lvProfiles.SelectedItem == null)
            {
                return;
            }

            SubProfile subProfile = (SubProfile)lvProfiles.SelectedItem;

            // Clearing the selection lets the same row be tapped again later.
            lvProfiles.SelectedItem = null;

            Console.WriteLine(subProfile.Name + " " + subProfile.Surname);

            SelectThisProfileForTesting(subProfile);

        }

        async void SelectThisProfileForTesting(SubProfile selectedTestingProfile)
        {

            // ---- Save the currently selected subprofile  ---- //
            Preferences.Set("ProfileSelectedForTesting", JsonConvert.SerializeObject(selectedTestingProfile));
            // ---- Save the currently selected subprofile  ---- //


            selfTest.UserProfile = selectedTestingProfile;

            selfTest.UUID = selectedTestingProfile.UUID;
            selfTest.ProfileType = selectedTestingProfile.ProfileType;
            selfTest.Data.Gender = selectedTestingProfile.Gender;
            selfTest.Data.FirstName = selectedTestingProfile.Name;
            selfTest.Data.LastName = selectedTestingProfile.Surname;
            // Dates are written as year-month-day; 5 March 1990 becomes "1990-03-05".
            selfTest.Data.DateOfBirth = String.Format("{0:yyyy-MM-dd}", selectedTestingProfile.DateOfBirth);
            // UserProfile is the object just assigned, so these read the selected profile's
            // address and contact fields.
            selfTest.Data.Address = selfTest.UserProfile.Street;
            selfTest.Data.Country = selfTest.UserProfile.Country;
            selfTest.Data.City = selfTest.UserProfile.City;
            selfTest.Data.Phone = selfTest.UserProfile.Phone;
            selfTest.Data.Postcode = selfTest.UserProfile.PostalCode;
            selfTest.Data.PassportNumber = selfTest.UserProfile.PassportNumber;

            User currentUser = await UserMethods.GetCurrentUserAsync();

            // Email and ParentUUID always come from the signed-in account, even when a sub-profile
            // was chosen.
            selfTest.Data.Email = currentUser.Email;
            selfTest.ParentUUID = currentUser.UUID;
            
            selfTest.TestProgress = "user_selected";
            // The test is stored before the stage advances, so the next stage can read the saved
            // selection.
            await SelfTestMethods.StoreSelftestInPreferencesAsync(selfTest);


            this.controller.ProgressSelfTestStage(false);


        }

    }
}
