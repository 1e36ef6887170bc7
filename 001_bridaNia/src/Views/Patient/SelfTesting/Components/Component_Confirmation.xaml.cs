/*
 * Runs the last step of a self test: it fills in completion fields, uploads the video (for video
 * verification), the control image and the test image, then submits the test to the API, with a
 * progress bar and labels showing each stage. The SelfTest passed to the constructor is the shared
 * state that every stage changes and saves back to preferences, so progress already made is kept
 * on the device. On iOS each image upload is tried up to three times, and a result counts as
 * uploaded when it starts with "http"; on other platforms the image URLs are set to a fixed text.
 * After a successful import the stored current test is removed and a continue button is shown,
 * which closes the page.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Acr.UserDialogs;
using FFImageLoading.Svg.Forms;
using bridaNia.Api.Models;
using bridaNia.Helpers;
using bridaNia.Services;
using Newtonsoft.Json;
using PhoneNumbers;
using Rg.Plugins.Popup.Extensions;
using Syncfusion.XForms.ProgressBar;
using Xamarin.Essentials;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;
using Xamarin.Forms.Xaml;

namespace bridaNia.Views.Patient.SelfTesting.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Component_Confirmation : ContentView
    {
        private SelfTestController controller;
        /// <summary>
        /// The test being submitted; each stage of UploadAndImportTest changes it and then writes
        /// it back through StoreSelftestInPreferencesAsync.
        /// </summary>
        private SelfTest selfTest;

        public Component_Confirmation(SelfTestController _controller, SelfTest _selfTest)
        {
            InitializeComponent();
            controller = _controller;
            selfTest = _selfTest;
        }

        private void ButtonCancelSubmit_OnClicked(object sender, EventArgs e)
        {
            OfferQuit();
        }

        /// <summary>
        /// The bool from UploadAndImportTest is ignored here; it is true on every path that
        /// finishes, whether or not the import worked.
        /// </summary>
        private async void ButtonConfirmAndSubmit_OnClicked(object sender, EventArgs e)
        {
            await UploadAndImportTest();
        }

        /// <summary>
        /// Stages run in a fixed order (completion data, video, control image, test image, details,
        /// import), and the test is saved after each one so a later stage can fail without losing
        /// earlier uploads.
        /// </summary>
        private async Task<bool> UploadAndImportTest()
        {
            var user = await UserMethods.GetCurrentUserAsync();
            
            Logger.Information($"UploadAndImportTest() {user.UUID} - Starting");
            
            await UpdateProgressBar(0);

            labelUploading1.Text = "UPLOADING...";

            gridUpload.IsVisible = true;

            // CompleteTestData returns void, so this method carries on as soon as CompleteTestData
            // reaches its first await rather than when it finishes.
            CompleteTestData();
            
            Logger.Information($"UploadAndImportTest() {user.UUID} - CompletedTestData - Uploading Images");

            await Task.Delay(100);

            System.Console.WriteLine("Submitting Test:" + selfTest.ValidationType);

            // Only video-verification tests send a video, and only while ReviewStatus is
            // ReadyForUpload, so a video already marked Uploaded is not sent again.
            if (selfTest.ValidationType == "VideoVerification")
            {
                labelUploading1.Text = "UPLOADING VIDEO";

                if (selfTest?.VideoReview != null && selfTest.VideoReview.ReviewStatus == ReviewStatus.ReadyForUpload)
                {
                    try
                    {
                        FileInfo file = new FileInfo(selfTest.VideoReview.VideoUrl);
                        // FileInfo.Length throws if the file at the path is missing, so this sits
                        // inside the try block.
                        long sizeInBytes = file.Length;

                        // UploadVideo gives back an empty string on any exception, so an empty
                        // result leaves the status at ReadyForUpload and the local path in
                        // VideoUrl.
                        var url = await UploadVideo(selfTest.VideoReview.VideoUrl, sizeInBytes);

                        if (url != "")
                        {
                            selfTest.VideoReview.ReviewStatus = ReviewStatus.Uploaded;
                            selfTest.VideoReview.VideoUrl = url;
                            selfTest.VideoReview.UploadDate = DateTime.Now;
                            await SelfTestMethods.StoreSelftestInPreferencesAsync(selfTest);
                        }
                    }
                    catch (Exception)
                    {
                        // error uploading video
                    }
                }
            }
            
            labelUploading1.Text = "UPLOADING CONTROL IMAGE";
            
            // ensure control image is uploaded
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                // Up to three attempts, 500 ms apart. The upload helper returns the input file
                // name when it throws, so a local path such as a file-system path fails the "http"
                // check and triggers the next attempt; if all three fail, ControlUrl keeps its
                // local path.
                var url = await UploadControlImage(selfTest.ControlUrl);
                if (!url.ToLower().StartsWith("http"))
                {
                    await Task.Delay(500);
                    url = await UploadControlImage(selfTest.ControlUrl);
                    if (!url.ToLower().StartsWith("http"))
                    {
                        await Task.Delay(500);
                        url = await UploadControlImage(selfTest.ControlUrl);
                    }
                }

                if (url.ToLower().StartsWith("http"))
                {
                    selfTest.ControlUrl = url;
                }
            }
            else
            {
                // Android shortcut
                await Task.Delay(900);
                // On every platform other than iOS no upload happens and ControlUrl is set to this
                // fixed text.
                selfTest.ControlUrl = "Android Upload Error";
            }

            await SelfTestMethods.StoreSelftestInPreferencesAsync(selfTest);
            Logger.Information($"UploadAndImportTest() {user.UUID} - Control Image Completed");
            
            // Progress steps differ by type: video verification goes to 85 then 95, self
            // declaration goes to 40 then 80, and both reach 100 only after a successful import.
            if (selfTest.ValidationType == "VideoVerification")
            {
                await UpdateProgressBar(85);
            }
            else
            {
                await UpdateProgressBar(40);

            }


            labelUploading1.Text = "UPLOADING TEST IMAGE";
            
            // ensure test image is uploaded
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                // Same three-attempt rule as the control image; on failure Data.ImageUrl keeps the
                // local path.
                var url = await UploadTestImage(selfTest.Data.ImageUrl);
                if (!url.ToLower().StartsWith("http"))
                {
                    await Task.Delay(500);
                    url = await UploadTestImage(selfTest.Data.ImageUrl);

                    if (!url.ToLower().StartsWith("http"))
                    {
                        await Task.Delay(500);
                        url = await UploadTestImage(selfTest.Data.ImageUrl);
                    }
                }

                if (url.ToLower().StartsWith("http"))
                {
                    selfTest.Data.ImageUrl = url;
                }

            }
            else
            {
                // Android Shortcut

                await Task.Delay(900);
                selfTest.Data.ImageUrl = "Android Upload Error";
            }

            await SelfTestMethods.StoreSelftestInPreferencesAsync(selfTest);
            Logger.Information($"UploadAndImportTest() {user.UUID} - Test Image Completed");

            if (selfTest.ValidationType == "VideoVerification")
            {
                // Adds 10 to the bar's current value, e.g. 85 becomes 95.
                await UpdateProgressBar(Convert.ToInt16(ProgressBarUploading.Progress) + 10);

            }
            else
            {
                await UpdateProgressBar(80);

            }
            labelUploading1.Text = "UPLOADING DETAILS";

            // Any validation type other than "VideoVerification" is recorded on the location as
            // "SelfDeclaration".
            if (selfTest.ValidationType == "VideoVerification")
            {
                selfTest.Location.TestValidationType = "VideoVerification";
            }
            else
            {
                selfTest.Location.TestValidationType = "SelfDeclaration";
            }

            await SelfTestMethods.StoreSelftestInPreferencesAsync(selfTest);

            var passportRequired = selfTest.PassportRequired;
            // When no passport is required, the passport number is blanked before submission so no
            // stale value is sent.
            if (!passportRequired)
            {
                selfTest.Data.PassportNumber = "";
            }

            System.Console.WriteLine("Submitting Test:" + selfTest.ValidationType);

            Logger.DebugMsg(
                "Component_Confirmation().Submitting Test:" + selfTest.ValidationType);
            try
            {
                // ApiService Import  - selfTest

                Logger.Information($"UploadAndImportTest() {user.UUID} - Submitting Import");

                bool hasImported = false;

                // The fake import is used only when the flag is on and the API URL does not
                // contain "prod" in any letter case; the test is written to the debug log as JSON
                // instead of being sent.
                if (Constants.UAT_FakeImport &&
                    !Constants.ApiUrl.ToLower().Contains("prod"))
                {
                    Logger.DebugMsg("(UAT) Fake Import: " + JsonConvert.SerializeObject(selfTest));
                    hasImported = true;
                }
                else
                {
                    hasImported = await ApiService.SubmitAndImportTest(selfTest);
                }

                if (hasImported)
                {
                    Logger.Information($"UploadAndImportTest() {user.UUID} - Import OK");

                    labelUploading1.Text = "UPLOADS COMPLETED!";

                    if (Constants.Lite)
                    {
                        labelUploading2.Text = "YOUR CERTIFICATE WILL BE EMAILED TO "+selfTest.Data.Email;
                    }
                    else
                    {
                        labelUploading2.Text = "YOUR CERTIFICATE WILL BE DELIVERED SHORTLY";
                    }
                    
                    

                    await UpdateProgressBar(100);

                    await Task.Delay(500);
                    
                    // The stored current test is removed only after a successful import, so after
                    // a failed attempt the saved copy stays in preferences.
                    Preferences.Remove("CurrentSelfTest");

                    BtnUploadOk.Text = "CONTINUE";
                    BtnUploadOk.Opacity = 1;
                    BtnUploadOk.IsVisible = true;
                    BtnUploadOk.IsEnabled = true;

                    // turn on localnotification code
                    StaticData.NotificationCountdown = 10;
                }
                else
                {
                    Logger.Information($"UploadAndImportTest() {user.UUID} - Import Error");
                    // The loading dialog is used to show the message, which is hidden after two
                    // seconds; the continue button stays hidden, so the upload grid remains on
                    // screen.
                    UserDialogs.Instance.ShowLoading("We were unable to submit your test. Please check your connectivity and try again.");
                    await Task.Delay(2000);
                    UserDialogs.Instance.HideLoading();
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(ex, "UploadAndImportTest()");
                UserDialogs.Instance.ShowLoading("We were unable to submit your test. Please check your connectivity and try again.");
                await Task.Delay(2000);
                UserDialogs.Instance.HideLoading();
            }

            return true;
        }

        private void ButtonRetryUpload_OnClicked(object sender, EventArgs e)
        {
        }

        private void ButtonUploadOK_OnClicked(object sender, EventArgs e)
        {
            // Hides the upload grid and leaves the page; PopAsync is started without being
            // awaited.
            gridUpload.IsVisible = false;
            this.Navigation.PopAsync();
        }

        /// <summary>
        /// Returns the uploaded URL, or the unchanged fileName if the upload throws; the caller
        /// tells the two apart by the "http" prefix.
        /// </summary>
        private async Task<string> UploadTestImage(string fileName)
        {
            try
            {
                AzureSelfTestStorage azureStorageService = new AzureSelfTestStorage();
                Logger.DebugMsg("UploadTestImage(iOS):" + fileName);
                return await azureStorageService.UploadImage(fileName);
            }
            catch (Exception e)
            {
                Logger.Exception(e, "UploadTestImage()");
                return fileName;
            }
        }

        /// <summary>
        /// Works the same way as UploadTestImage: it returns the uploaded URL, or fileName if the
        /// upload throws.
        /// </summary>
        private async Task<string> UploadControlImage(string fileName)
        {
            try
            {
                AzureSelfTestStorage azureStorageService = new AzureSelfTestStorage();
                Logger.DebugMsg("UploadControlImage(iOS):" + fileName);
                return await azureStorageService.UploadImage(fileName);
            }
            catch (Exception e)
            {
                Logger.Exception(e, "UploadControlImage()");
                return fileName;
            }
        }

        private async Task<string> UploadVideo(string filePath, long fileSize)
        {
            try
            {
                // The blob service gets this component and a storage connection string; an
                // exception from building it or from the upload returns an empty string.
                VideoBlobStorageService blobService = new VideoBlobStorageService(this,
                    "DefaultEndpointsProtocol=https;AccountName=examplestorageaccount;AccountKey" +
                    "=<storage-account-key>" +
                    ";EndpointSuffix=core.windows.net");

                return await blobService.UploadBlob(filePath, fileSize);
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Stamps the test with the current time and location code, marks it processed, and clears
        /// the control-delay and photo flags. Any exception in these steps is swallowed, and the
        /// test is saved to preferences in either case.
        /// </summary>
        private async void CompleteTestData()
        {
            try
            {
                var user = await UserMethods.GetCurrentUserAsync();
                var location = selfTest.Location;
                selfTest.Data.TestedDate = DateTime.Now;
                selfTest.Data.LocationCode = location.LocationCode;
                
                
                selfTest.Processed = true;
                selfTest.ControlDelayActive = false;
                selfTest.ReadyForTestPhoto = false;

                
                // An empty default stands for an absent key; only a non-empty stored reference
                // replaces the one already on the test.
                var twelveDigit = Xamarin.Essentials.Preferences.Get("TwelveDigitReference", "");
                if (twelveDigit != "")
                {
                    selfTest.TwelveDigitReference = twelveDigit;
                }

                // For FitToFly and VenueCheckIn appointments, the ethnicity, vaccination and
                // travel fields are set to null before upload.
                if (selfTest.Data.AppointmentType == "FitToFly" || selfTest.Data.AppointmentType == "VenueCheckIn")
                {
                    selfTest.Data.Ethnicity = null;
                    selfTest.Data.VaccinationType = null;
                    selfTest.Data.DateOfArrival = null;
                    selfTest.Data.ModeOfTransport = null;
                    selfTest.Data.TransportNumber = null;
                    selfTest.Data.DateOfTestOnLastDeparture = null;
                }

                selfTest.AppVersion = VersionTracking.CurrentVersion;
                selfTest.mobileType = user.mobileType;
                
                
            }
            catch (Exception)
            {
            }

            // Store details in app file system in case user disconnects before server upload is complete
            await SelfTestMethods.StoreSelftestInPreferencesAsync(selfTest);

            await Task.Delay(100);
        }

        /// <summary>
        /// BeginInvokeOnMainThread only queues the change on the UI thread, so this returns before
        /// the bar is redrawn; callers that read Progress straight after may still see the old
        /// value.
        /// </summary>
        public async Task UpdateProgressBar(int percentage)
        {
            Device.BeginInvokeOnMainThread(() => { ProgressBarUploading.Progress = percentage; });
        }

        private void TestPhotoButton_OnClicked(object sender, EventArgs e)
        {
            MediaPicker.CapturePhotoAsync(new MediaPickerOptions{Title = "Take Photograph"});
        }
        
        private async void OfferQuit()
        {
        }
        

    }
}
