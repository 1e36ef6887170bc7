/*
 * Lets the user set the profile image of the account holder or, when a UUID is given, of a
 * sub-profile. On load it shows the stored avatar, or initials when no real image is stored. The
 * update button leads to TakePhoto. TakePhoto captures a photo, checks it for a face through the
 * Face REST API, uploads it through AzureProfileStorage, saves the returned URL through
 * ApiService, redraws the avatar, closes the popup and sends MessagingCenter notices. SelectPhoto
 * takes the same path from the gallery but skips the face check. _uuid decides which profile every
 * step reads and writes.
 */
using Acr.UserDialogs;
using bridaNia.Api.Models;
using bridaNia.DAL.Models.Azure;
using bridaNia.Helpers;
using bridaNia.Services;
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bridaNia.Views.Patient.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SetProfileImagePopup : PopupPage
    {
        /// <summary>
        /// Set only by the constructor; when true, InitPage swaps the popup's texts for update
        /// wording.
        /// </summary>
        public bool _isUpdate = false;
        /// <summary>
        /// Local path of the last photo taken or picked, assigned just before it is checked and
        /// uploaded.
        /// </summary>
        public string profile_image = "";
        // The profile whose image is set: "" for the account holder, else a sub-profile's UUID.
        private string _uuid = "";

        /// <summary>
        /// Sent as the Ocp-Apim-Subscription-Key header on every face detection request.
        /// </summary>
        private string _SubscriptionKey = "<FACE_API_SUBSCRIPTION_KEY>";
        /// <summary>
        /// Base address of the face detection call; MakeAnalysisRequest appends the query string to
        /// it.
        /// </summary>
        private string _UriBase = Constants.FaceApiUrl;

        public SetProfileImagePopup(bool isUpdate, string uuid)
        {
            InitializeComponent();

            // Both fields must be set before InitPage runs, since it reads _isUpdate and, through
            // LoadProfileImage, _uuid.
            _isUpdate = isUpdate;
            _uuid = uuid;

            InitPage();
        }

        private async void InitPage()
        {
            if (_isUpdate)
            {
                ButtonClose.Text = "CLOSE";
                ButtonUpdateImage.Text = "UPDATE PROFILE IMAGE";
                LabelHeading.Text = "PROFILE IMAGE";
                LabelSubHeading.Text = "UPDATE";
                LabelSubText.Text = "Would you like to update your profile image now?";
            }

            try
            {
                // LoadProfileImage is async void and is not awaited, so the popup can appear
                // before the stored avatar is fetched.
                LoadProfileImage();
            }
            catch (Exception)
            {

            }
        }

        private async void LoadProfileImage()
        {
            var image = await UserMethods.GetUserAvatarAsync(_uuid);
            // A stored value containing "default" leaves the grid as it is; any other value is
            // fetched again and drawn.
            if (!image.Contains("default"))
            {
                var user_avatar = await UserMethods.GetUserAvatarAsync(_uuid);
                // An empty value or one under 5 characters falls back to "defaultavatar.png",
                // which SwitchProfileImageTo draws as initials; for example "" becomes the
                // initials view.
                if (user_avatar == "" || user_avatar.Length < 5)
                {
                    user_avatar = "defaultavatar.png";
                }

                SwitchProfileImageTo(user_avatar);
            }
        }

        /// <summary>
        /// Builds a new AvatarView from the current user and makes it the grid's only child.
        /// Initials come from the first letters of Name and Surname, so "anna" and "lee" give "AL";
        /// Substring(0, 1) needs both to be at least one character long.
        /// </summary>
        private async void SwitchProfileImageTo(string imageURL)
        {
            var user = await UserMethods.GetCurrentUserAsync();

            // Any value containing "default" in any letter case, or an empty one, uses the bundled
            // image; every other value must be an absolute URI, because new Uri parses it below.
            if (imageURL.ToLower().Contains("default") || imageURL == "")
            {
                var avt = new Xamarin.CommunityToolkit.UI.Views.AvatarView
                {
                    Text = user.Name.Substring(0, 1).ToUpper() + user.Surname.Substring(0, 1).ToUpper(),
                    Color = Color.FromHex("#1b63a2"),
                    TextColor = Color.White,
                    HorizontalOptions = LayoutOptions.Center,
                    Size = 100,
                    BorderColor = Color.Black,
                    Source = "defaultavatar.png"
                };

                avt.Opacity = 0.1;

                // Clearing first keeps exactly one avatar in GridAvatar after each switch.
                GridAvatar.Children.Clear();
                GridAvatar.Children.Add(avt);
                avt.Opacity = 1.0;
            }
            else
            {
                // Caching is off, so the image is read from the URI instead of from a cached copy.
                var ImageSource = new UriImageSource
                {
                    Uri = new Uri(imageURL),
                    CachingEnabled = false,
                    CacheValidity = new TimeSpan(0, 0, 0, 1)
                };
                var avt = new Xamarin.CommunityToolkit.UI.Views.AvatarView
                {
                    Text = user.Name.Substring(0, 1).ToUpper() + user.Surname.Substring(0, 1).ToUpper(),
                    TextColor = Color.White,
                    Color = Color.FromHex("#1b63a2"),
                    HorizontalOptions = LayoutOptions.Center,
                    Size = 100,
                    BorderColor = Color.Black,
                    Source = ImageSource
                };

                avt.Opacity = 0.1;

                GridAvatar.Children.Clear();
                GridAvatar.Children.Add(avt);
                avt.Opacity = 1.0;
            }
        }

        private async void TakeOrChoosePhotoAsync()
        {
            // The button path goes straight to the camera; the source picker in
            // TakeOrChoosePhotoNow is not used here.
            TakePhoto();
        }

        private async void TakeOrChoosePhotoNow()
        {
            try
            {
                CancellationTokenSource ctsLocal;
                ctsLocal = new CancellationTokenSource();
                // "Choose Photo" leads to SelectPhoto and "Use Camera" to TakePhoto; Cancel or any
                // other result does nothing. Errors raised while showing the sheet end up in the
                // alert below.
                var action = await Acr.UserDialogs.UserDialogs.Instance.ActionSheetAsync("Choose Photo Source", "Cancel", null, ctsLocal.Token, "Choose Photo", "Use Camera");
                if (ctsLocal.IsCancellationRequested)
                    return;

                if (action == "Choose Photo")
                {
                    SelectPhoto();
                }

                if (action == "Use Camera")
                {
                    TakePhoto();
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }

        private async void TakePhoto()
        {
            await CrossMedia.Current.Initialize();

            // Both a camera and support for taking photos are required; otherwise an alert is
            // shown and nothing changes.
            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                await DisplayAlert("No Camera", ":( No camera available.", "OK");
                return;
            }

            var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
            {
                Directory = "profile",
                Name = "profile.png",
                RotateImage = true,
                PhotoSize = Plugin.Media.Abstractions.PhotoSize.Small,
                CompressionQuality = 30,
                CustomPhotoSize = 25,
                MaxWidthHeight = 2000
            }).ConfigureAwait(true);

            // A null result means the capture produced no file; the method returns with no dialog
            // shown.
            if (file == null)
                return;

            profile_image = file.Path;

            UserDialogs.Instance.ShowLoading("Verifying Profile Image");

            try
            {
                var faceDetected = await MakeAnalysisRequest(profile_image);
                if (!faceDetected)
                {
                    // ShowLoading is used here to display the message text; it stays for 3 seconds
                    // and then hides, leaving the popup open for another try.
                    UserDialogs.Instance.ShowLoading("Your face could not be clearly detected, please try again");
                    await Task.Delay(3000);
                    UserDialogs.Instance.HideLoading();
                    return;
                }
            }
            catch (Exception)
            {
                UserDialogs.Instance.ShowLoading("Something went wrong - please try again");
                await Task.Delay(2000);
                UserDialogs.Instance.HideLoading();
                return;
            }

            UserDialogs.Instance.ShowLoading("Updating Profile Image");

            //upload azure
            var azure_reference = await UploadProfileImage(profile_image);
            // An empty string is UploadProfileImage's failure signal; the record and the view stay
            // unchanged.
            if (azure_reference == "")
            {
                UserDialogs.Instance.ShowLoading("Something went wrong - please try again");
                await Task.Delay(2000);
                UserDialogs.Instance.HideLoading();
                return;
            }

            // Update the user table
            await UpdateAvatarForUserRecord(azure_reference);

            // Switch View
            SwitchProfileImageTo(azure_reference);

            UserDialogs.Instance.HideLoading();

            // The pop is not awaited. The message is sent with this page as sender, so subscribers
            // must listen for SetProfileImagePopup.
            Navigation.PopPopupAsync();
            // The notices are sent after the pop starts, and _uuid still names the profile that
            // changed.
            SendImageUpdated();
        }

        /// <summary>
        /// Resolves the target UUID: for "" it fetches the account holder's own UUID, otherwise it
        /// uses the sub-profile's. Only a non-null API result updates the cached avatar and removes
        /// the local file. An exception from the API call is logged and true is still returned.
        /// False comes only when building the request throws. Both callers ignore the result.
        /// </summary>
        private async Task<bool> UpdateAvatarForUserRecord(string azure_blob_url)
        {
            try
            {
                UpdateAvatar uv = new UpdateAvatar();
                uv.UUID = _uuid == "" ? await UserMethods.GetUserUUIDAsync() : _uuid;
                uv.Avatar = azure_blob_url;
                try
                {
                    var resulting = await ApiService.UpdateAvatar(uv);
                    if (resulting != null)
                    {
                        // The cached user keeps the new image, the holder's or the sub-profile's.
                        if (_uuid == "")
                        {
                            UserMethods.SetUserAvatar(azure_blob_url);
                        }
                        else
                        {
                            UserMethods.SetSubUserAvatar(azure_blob_url, _uuid);
                        }
                        // Removes any local file named after the UUID; for UUID "abc" that is
                        // abc.png in LocalApplicationData.
                        var saveTo = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), uv.UUID + ".png");
                        if (File.Exists(saveTo))
                        {
                            File.Delete(saveTo);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Exception(ex, "Error updating Avatar for " + uv.UUID);
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex, "UpdateAvatarForUserRecord()");
                return false;
            }
        }

        private async Task<string> UploadProfileImage(string _image)
        {
            string azure_reference = "";
            try
            {
                // A new storage object per upload; the string it returns is stored as the avatar
                // and drawn through SwitchProfileImageTo, so it must be an absolute URI.
                AzureProfileStorage profileStorage = new AzureProfileStorage();
                azure_reference = await profileStorage.UploadImage(_image);
            }
            catch (Exception ex)
            {

            }

            // On any upload failure this returns an empty string. The callers then keep the stored
            // image and leave the popup open.
            return azure_reference;
        }

        private async void SelectPhoto()
        {
            await CrossMedia.Current.Initialize();

            // The same camera check as TakePhoto applies, so picking from the gallery only goes
            // ahead on a device with a camera that can take photos.
            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                await DisplayAlert("No Camera", ":( No camera available.", "OK");
                return;
            }

            // Compresses harder than TakePhoto (20 against 30), and no face check follows.
            var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
            {
                PhotoSize = Plugin.Media.Abstractions.PhotoSize.Small,
                CompressionQuality = 20,
                CustomPhotoSize = 25,
                MaxWidthHeight = 2000
            }).ConfigureAwait(true);

            if (file == null)
                return;

            profile_image = file.Path;

            UserDialogs.Instance.ShowLoading("Updating Profile Image");

            //upload azure
            var azure_reference = await UploadProfileImage(profile_image);
            if (azure_reference == "")
            {
                UserDialogs.Instance.ShowLoading("Something went wrong - please try again");
                await Task.Delay(2000);
                UserDialogs.Instance.HideLoading();
                return;
            }

            // Update the user table
            await UpdateAvatarForUserRecord(azure_reference);

            // Switch View
            SwitchProfileImageTo(azure_reference);

            UserDialogs.Instance.HideLoading();

            // Ends the same way as TakePhoto: the pop is not awaited, then the notices go out.
            Navigation.PopPopupAsync();
            SendImageUpdated();
        }

        private void UpdateProfileImage_OnClicked(object sender, EventArgs e)
        {
            TakeOrChoosePhotoAsync();
        }

        private void SkipProfileImageUpdate_OnClicked(object sender, EventArgs e)
        {
            // Closes without uploading, saving or sending any notice.
            Navigation.PopPopupAsync();
        }

        /// <summary>
        /// Tells the dashboard and the edit pages that the image changed: the account holder's, or
        /// a sub-profile's (with its UUID for the edit pages, without it for the dashboard).
        /// </summary>
        private void SendImageUpdated()
        {
            if (_uuid == "")
            {
                MessagingCenter.Send(this, "AvatarUpdated");
                MessagingCenter.Send(this, "AvatarUpdatedInitProfilePage");
            }
            else
            {
                // MessagingCenter matches subscribers by sender type and argument type, so these
                // two sends reach the string-argument and no-argument subscribers separately.
                MessagingCenter.Send(this, "SubUserProfileImageUpdated", _uuid);
                MessagingCenter.Send(this, "SubUserProfileImageUpdated");
            }
        }

        /// <summary>
        /// Returns the contents of the specified file as a byte array.
        /// </summary>
        /// <param name="imageFilePath">The image file to read.</param>
        /// <returns>The byte array of the image data.</returns>
        public byte[] GetImageAsByteArray(string imageFilePath)
        {
            // The file is opened read-only, and its whole length is read in one call; the int cast
            // limits this to files under 2 GB.
            using (FileStream fileStream = new FileStream(imageFilePath, FileMode.Open, FileAccess.Read))
            {
                BinaryReader binaryReader = new BinaryReader(fileStream);
                return binaryReader.ReadBytes((int)fileStream.Length);
            }
        }

        /// <summary>
        /// Checks whether a face is detected in the specified image file by using the Face REST API.
        /// </summary>
        /// <param name="imageFilePath">The image file with which to analyze</param>
        public async Task<bool> MakeAnalysisRequest(string imageFilePath)
        {
            try
            {
                HttpClient client = new HttpClient();

                // Request headers.
                client.DefaultRequestHeaders.Add("Ocp-Apim-Subscription-Key", _SubscriptionKey);

                // Request parameters.
                string requestParameters = "returnFaceId=true&" +
                    "returnFaceLandmarks=false&" +
                    "returnFaceAttributes=age,gender,headPose,smile,facialHair,glasses,emotion,hair,makeup,occlusion,accessories,blur,exposure,noise";

                // Assemble the URI for the REST API Call.
                string uri = _UriBase + "?" + requestParameters;

                HttpResponseMessage response;

                // Request body. Posts a locally stored image.
                byte[] byteData = GetImageAsByteArray(imageFilePath);

                using (ByteArrayContent content = new ByteArrayContent(byteData))
                {
                    // The image is sent as "application/octet-stream".
                    content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");

                    response = await client.PostAsync(uri, content);

                    var response_string = await response.Content.ReadAsStringAsync();

                    // The body must be a JSON array. "[]" gives 0 and false, one detected face
                    // gives true. An error object cannot become a list and throws, which ends in
                    // the catch.
                    var all_response = JsonConvert.DeserializeObject<List<FaceResponseModel>>(response_string);
                    var response_count = all_response.Count;
                    if (response_count > 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure, whether network, HTTP, file or parsing, returns false, which
                // TakePhoto reports as a face not detected.
                Logger.Exception(ex, "MakeAnalysisRequest() [Face]");
                return false;
            }
        }

    }
}
