/*
 * Lets the user replace their profile avatar with a photo from the gallery or the camera. The
 * update button opens an action sheet, and the chosen source leads to picking or capturing a
 * photo. The photo's local path is kept in profile_image and passed to the upload routine. That
 * routine uploads the file, stores the returned reference locally and on the server, saves
 * application properties, broadcasts "UserProfileChanged" and dismisses the popup. The avatar view
 * is filled from the stored avatar when the popup opens and again after an update.
 */
using Acr.UserDialogs;
using bridaNia.Api.Models;
using bridaNia.Helpers;
using bridaNia.Services;
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Application = Xamarin.Forms.Application;

using Plugin.Media;
using Plugin.Media.Abstractions;

namespace bridaNia.Views.Patient.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SetAvatarPopup : Popup
    {
        /// <summary>
        /// Local file path of the most recently picked or captured photo; it stays empty until a
        /// photo is chosen.
        /// </summary>
        public string profile_image = "";

        public SetAvatarPopup()
        {
            InitializeComponent();

            InitPage();
        }

        private async void InitPage()
        {

            try
            {
                LoadProfileImage();
            }
            catch (Exception ex)
            {

            }

        }
        private async void LoadProfileImage()
        {
            var source = await UserMethods.GetUserAvatarAsync();
            // The view is only set when the stored avatar does not contain "default"; otherwise it
            // keeps the source given in XAML.
            if (!source.Contains("default"))
            {
                var avatar = await UserMethods.GetUserAvatarAsync();

                // Any value shorter than five characters, for example "a.pn", falls back to the
                // bundled "defaultavatar.png".
                if (avatar == "" || avatar.Length < 5)
                {
                    avatar = "defaultavatar.png";
                }

                avatarView.Source = avatar;
            }
        }

        private async void TakeOrChoosePhotoAsync() // take or choose photo menu
        {
            TakeOrChoosePhotoNow();
        }

        private async void TakeOrChoosePhotoNow() // take or choose
        {
            try
            {
                CancellationToken ct = new CancellationToken();

                // Returns the text of the tapped button, so "Cancel" or a dismissed sheet matches
                // neither branch below and nothing happens.
                var action = await UserDialogs.Instance.ActionSheetAsync("Choose Photo Source", "Cancel", null, ct, "Choose Photo", "Use Camera");

                if (ct.IsCancellationRequested)
                {
                    return;
                }
                else
                {
                    // These comparisons must match the button labels passed to ActionSheetAsync
                    // exactly.
                    if (action == "Choose Photo")
                    {
                        SelectPhoto();
                    }

                    if (action == "Use Camera")
                    {
                        TakePhoto();
                    }
                }
            }
            catch (Exception exx)
            {
            }

        } // end of take or choose


        private async void TakePhoto() // take camera photo
        {
            // The media plugin must be initialised before its availability flags are read.
            await CrossMedia.Current.Initialize();

            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                return;
            }

            // Saves a small, unrotated capture as profile.png under a "profile" directory.
            var file = await CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
            {
                Directory = "profile",
                Name = "profile.png",
                RotateImage = false,
                PhotoSize = PhotoSize.Small,
            });

            if (file == null)
                return;

            profile_image = file.Path;

            await UploadImageAndSetProperties(profile_image);
             
            // Runs only after the upload has finished, so it reads the newly stored avatar
            // reference.
            LoadProfileImage();
        }


        /// <summary>
        /// Shows the loading overlay, uploads, stores the returned reference both in user settings
        /// and on the server, removes any cached local copy named by the user's UUID, persists
        /// properties and notifies listeners. Returns an empty string, storing nothing, if the
        /// upload fails.
        /// </summary>
        private async Task<string> UploadImageAndSetProperties(string _image) // uploads image to azure and updates local properties
        {
            UserDialogs.Instance.ShowLoading("Storing New Profile Image");

            string azure_reference = "";

            try
            {
                var myStorage = new AzureProfileStorage();

                azure_reference = await myStorage.UploadImage(_image);
                // Turning an empty reference into an exception jumps to the catch block, so
                // neither the settings nor the server are updated.
                if (azure_reference == "")
                    throw new System.IO.IOException("Profile image upload failed");

                // The new reference is saved locally before the UUID is read for the server
                // request.
                await UserMethods.SetUserAvatarAsync(azure_reference);

                UpdateAvatar ua = new UpdateAvatar
                {
                    UUID = await UserMethods.GetUserUUIDAsync(),
                    Avatar = azure_reference
                };


                var updateApi = await ApiService.UpdateAvatar(ua);
                if (updateApi != null)
                {
                    // When the server accepts the update, any file in local application data named
                    // after the user's UUID with ".png" is deleted.
                    var cachedAvatarPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ua.UUID + ".png");

                    if (System.IO.File.Exists(cachedAvatarPath))
                    {
                        System.IO.File.Delete(cachedAvatarPath);
                    }

                }


                // update avatar image now on all
                await Xamarin.Forms.Application.Current.SavePropertiesAsync();
                LoadProfileImage();

                MessagingCenter.Send<SetAvatarPopup>(this, "UserProfileChanged");

            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();

            }

            UserDialogs.Instance.HideLoading();
            // The popup is dismissed with a null result after both success and failure.
            Dismiss(null);

            return azure_reference;

        }

        private async void SelectPhoto() // gallery photo
        {

            await CrossMedia.Current.Initialize();

            if (!CrossMedia.Current.IsPickPhotoSupported)
                return;


            var file = await CrossMedia.Current.PickPhotoAsync();

            if (file == null)
                return;



            profile_image = file.Path;

            // Unlike the camera path, nothing is reloaded here, because the upload routine already
            // refreshes the view.
            await UploadImageAndSetProperties(profile_image);
            

        }

        void UpdateProfileImage_OnClicked(object sender, EventArgs e)
        {
            TakeOrChoosePhotoAsync();
        }

        void SkipProfileImageUpdate_OnClicked(object sender, EventArgs e)
        {
            // Skipping leaves the avatar unchanged and pops the current modal page.
            Navigation.PopModalAsync();
        }
    }
}
