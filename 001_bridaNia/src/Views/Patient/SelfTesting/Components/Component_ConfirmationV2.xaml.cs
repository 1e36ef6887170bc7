/*
 * Code-behind for the final self-test confirmation screen. Confirm runs UploadAndImportTest, which
 * fills in the remaining test fields, uploads the control and test images to Azure storage, and
 * submits the test to the API, while updating a progress bar and status labels. The shared
 * selfTest object is changed in place and saved to preferences after each stage, so uploaded URLs
 * and status changes are kept in the stored copy as they happen. After a successful import, or
 * after the user confirms cancelling, the CurrentSelfTest preference is removed and the page is
 * popped.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using System.Threading.Tasks;
using bridaNia.Api.Models;
using bridaNia.Helpers;
using bridaNia.Services;
using Acr.UserDialogs;

namespace bridaNia.Views.Patient.SelfTesting.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Component_ConfirmationV2
    {
        /// <summary>
        /// Passed in by the constructor; not read anywhere in the methods of this class.
        /// </summary>
        SelfTestController controller;
        /// <summary>
        /// The test being submitted; every upload stage writes its results back into this object.
        /// </summary>
        SelfTest selfTest;

        public Component_ConfirmationV2(SelfTestController _controller, SelfTest _selfTest)
        {
            // Must run before any handler, because the handlers use named XAML elements such as
            // gridUpload and ProgressBarUploading.
            InitializeComponent();
            controller = _controller;
            selfTest = _selfTest;
        }

        //Called when Cancel Button clicked
        void ButtonCancelSubmit_OnClicked(object sender, EventArgs e)
        {
            OfferQuit();
        }


        //Called when Confirm Button clicked
        async void ButtonConfirmAndSubmit_OnClicked(object sender, EventArgs e)
        {
            // The returned flag is not checked; all progress and error feedback is shown inside
            // UploadAndImportTest.
            var imports = await UploadAndImportTest();


        }

        /// <summary>
        /// Returns true on every path, including a failed or throwing import, so the result does
        /// not signal success. Feedback goes through labels, the progress bar and a timed overlay.
        /// </summary>
        async Task<bool> UploadAndImportTest()
        {

            // The user is used here only to tag the debug log lines with a UUID.
            var activeUser = await UserMethods.GetCurrentUserAsync();
            Logger.DebugMsg($"UploadAndImportTest() {activeUser.UUID} - Starting");
            await UpdateProgressBar(0);

            labelUploading1.Text = "UPLOADING...";
            gridUpload.IsVisible = true;
            CompleteTestData();
            Logger.DebugMsg($"UploadAndImportTest() {activeUser.UUID} - CompletedTestData - Uploading Images");

            await Task.Delay(100);

            System.Console.WriteLine("Submitting Test:" + selfTest.ValidationType);


            var videoUsed = false;
            // The video branch only acts when a review exists and is still Pending. It then marks
            // the review Uploaded, stamps the upload time and saves. Any exception in this block
            // is swallowed, so the image uploads still run.
            if (selfTest.ValidationType == "VideoVerification")
            {
                videoUsed = true;
                labelUploading1.Text = "UPLOADING VIDEO";

                if (selfTest.VideoReview != null)
                {
                    if (selfTest.VideoReview.ReviewStatus.Equals(ReviewStatus.Pending))
                    {
                        try
                        {
                            var fileInfo = new System.IO.FileInfo(selfTest.VideoReview.VideoUrl);
                            var fileSize = fileInfo.Length;
                            var azureVideoName = "123";
                            if (azureVideoName != "")
                            {
                                selfTest.VideoReview.ReviewStatus = ReviewStatus.Uploaded;
                                selfTest.VideoReview.VideoUrl = azureVideoName;
                                selfTest.VideoReview.UploadDate = DateTimeOffset.Now;
                                await SelfTestMethods.StoreSelftestInPreferencesAsync(selfTest);
                            }
                        }
                        catch (Exception)
                        {
                        }

                    }
                }

            }

            labelUploading1.Text = "UPLOADING CONTROL IMAGE";
            // Up to three attempts are made, 500 ms apart. A result counts as uploaded only if it
            // begins with "http", ignoring case. The upload helper returns the original file name
            // on an exception, and that name fails the check unless it also starts with http.
            var controlImageUrl = await UploadControlImage(selfTest.ControlUrl);

            if (!controlImageUrl.ToLower().StartsWith("http"))
            {
                await Task.Delay(500);
                controlImageUrl = await UploadControlImage(selfTest.ControlUrl);
                if (!controlImageUrl.ToLower().StartsWith("http"))
                {
                    await Task.Delay(500);
                    controlImageUrl = await UploadControlImage(selfTest.ControlUrl);
                }
            }

            // ControlUrl is replaced only by a real URL. After three failures it keeps the local
            // path and the submission continues anyway.
            if (controlImageUrl.ToLower().StartsWith("http"))
            {
                selfTest.ControlUrl = controlImageUrl;
            }



            await SelfTestMethods.StoreSelftestInPreferencesAsync(selfTest);
            Logger.DebugMsg($"UploadAndImportTest() {activeUser.UUID} - Control Image Completed");

            // Progress with video is 0, 0.85, then 1.0. Without video it is 0, 0.4, 0.8, then 1.0.
            if (videoUsed)
            {
                await UpdateProgressBar(0.85);
            }
            else
            {
                await UpdateProgressBar(0.4);
            }

            labelUploading1.Text = "UPLOADING TEST IMAGE";

            // Same three-attempt, "http"-prefix retry as the control image, applied to the test
            // image path.
            var testImageUrl = await UploadTestImage(selfTest.Data.ImageUrl);
            if (!testImageUrl.ToLower().StartsWith("http"))
            {
                await Task.Delay(500);
                testImageUrl = await UploadTestImage(selfTest.Data.ImageUrl);
                if (!testImageUrl.ToLower().StartsWith("http"))
                {
                    await Task.Delay(500);
                    testImageUrl = await UploadTestImage(selfTest.Data.ImageUrl);
                }
            }
            if (testImageUrl.ToLower().StartsWith("http"))
            {
                selfTest.Data.ImageUrl = testImageUrl;
            }

            await SelfTestMethods.StoreSelftestInPreferencesAsync(selfTest);
            Logger.DebugMsg($"UploadAndImportTest() {activeUser.UUID} - Test Image Completed");

            if (!videoUsed)
            {
                await UpdateProgressBar(0.8);
            }


            labelUploading1.Text = "UPLOADING DETAILS";

            // Any validation type other than VideoVerification is recorded on the location as
            // SelfDeclaration.
            if (selfTest.ValidationType == "VideoVerification")
            {
                selfTest.Location.TestValidationType = "VideoVerification";
            }
            else
            {
                selfTest.Location.TestValidationType = "SelfDeclaration";
            }

            await SelfTestMethods.StoreSelftestInPreferencesAsync(selfTest);

            // When no passport is required, the number is cleared to an empty string before
            // submission.
            if (selfTest.PassportRequired == false)
            {
                selfTest.Data.PassportNumber = "";
            }

            System.Console.WriteLine("Submitting Test:" + selfTest.ValidationType);
            Logger.DebugMsg($"Component_Confirmation().Submitting Test:" + selfTest.ValidationType);
            try
            {
                Logger.DebugMsg($"UploadAndImportTest() {activeUser.UUID} - Submitting Import");
                var result = false;
                // A simulated import runs only when UAT_FakeImport is set and ApiUrl does not
                // contain "prod" in any case. It logs the serialized test and counts as success
                // without calling the API.
                if ((Constants.UAT_FakeImport) && (!Constants.ApiUrl.ToLower().Contains("prod")))
                {
                    Logger.DebugMsg($"(UAT) Fake Import: " + JsonConvert.SerializeObject(selfTest));
                    result = true;
                }
                else
                {
                    result = await ApiService.SubmitAndImportTest(selfTest);
                }
                if (result == true)
                {
                    Logger.DebugMsg($"UploadAndImportTest() {activeUser.UUID} - Import OK");
                    labelUploading1.Text = "UPLOADS COMPLETED!";
                    if (Constants.Lite)
                    {
                        // In Lite builds the message names the email address the certificate is
                        // sent to.
                        labelUploading2.Text = $"YOUR CERTIFICATE WILL BE EMAILED: {selfTest.Data.Email}";
                    }
                    else
                    {
                        labelUploading2.Text = "YOUR CERTIFICATE WILL BE DELIVERED SHORTLY";
                    }

                    await UpdateProgressBar(1.0);
                    await Task.Delay(500);

                    // The saved in-progress test is discarded only after a successful import. The
                    // CONTINUE button is then shown and enabled so the user can leave through
                    // ButtonUploadOK_OnClicked.
                    Preferences.Remove("CurrentSelfTest");
                    BtnUploadOk.Text = "CONTINUE";
                    BtnUploadOk.Opacity = 1;
                    BtnUploadOk.IsVisible = true;
                    BtnUploadOk.IsEnabled = true;
                    StaticData.NotificationCountdown = 10;
                }
                else
                {
                    Logger.Information($"UploadAndImportTest() {activeUser.UUID} - Import Error");
                    // On a false result, the loading overlay is used as a two-second message and
                    // then hidden. CurrentSelfTest stays in preferences.
                    UserDialogs.Instance.ShowLoading("We were unable to submit your test. Please check your connectivity and try again.", MaskType.Black);
                    await Task.Delay(2000);
                    UserDialogs.Instance.HideLoading();

                }
            }
            catch (Exception e)
            {
                // Exceptions from the submit are handled like a false result: they are logged and
                // the same two-second message is shown.
                Logger.Exception(e, "UploadAndImportTest()");
                UserDialogs.Instance.ShowLoading("We were unable to submit your test. Please check your connectivity and try again.", MaskType.Black);
                await Task.Delay(2000);
                UserDialogs.Instance.HideLoading();
            }

            return true;
        }


        void ButtonRetryUpload_OnClicked(object sender, EventArgs e)
        {
        }


        void ButtonUploadOK_OnClicked(object sender, EventArgs e)
        {
            // Hides the upload overlay before leaving the page.
            gridUpload.IsVisible = false;
            Navigation.PopAsync();
        }

        /// <summary>
        /// Creates a new storage service on each call. On any exception it returns the original
        /// file name, which the caller's "http" check treats as a failed upload.
        /// </summary>
        async Task<String> UploadTestImage(String fileName)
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
        /// Same as UploadTestImage, used for the control image, with its own log tag.
        /// </summary>
        async Task<String> UploadControlImage(String fileName)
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

        /// <summary>
        /// Stamps the test with the tested time, location code, app version and mobile type, and
        /// clears the Processed-stage flags. Errors while filling fields are swallowed, but the
        /// test is still saved afterwards.
        /// </summary>
        async void CompleteTestData()
        {
            try
            {
                var user = await UserMethods.GetCurrentUserAsync();
                var testLocation = selfTest.Location;
                selfTest.Data.TestedDate = DateTimeOffset.Now;

                selfTest.Data.LocationCode = testLocation.LocationCode;
                selfTest.Processed = true;
                selfTest.ControlDelayActive = false;
                selfTest.ReadyForTestPhoto = false;

                // An empty default means the key is missing, so only a stored, non-empty reference
                // overwrites the one on the test.
                string twelveDigitReference = Preferences.Get("TwelveDigitReference", "");
                if (twelveDigitReference != "")
                {
                    selfTest.TwelveDigitReference = twelveDigitReference;
                }

                if ((selfTest.Data.AppointmentType == "FitToFly") || (selfTest.Data.AppointmentType == "VenueCheckIn"))
                {
                    //Ensure that public release is not burdened with family travel details
                    selfTest.Data.Ethnicity = null;
                    // Clears the travel-related fields for these two appointment types, so they
                    // are submitted as null.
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

            await SelfTestMethods.StoreSelftestInPreferencesAsync(selfTest);
            await Task.Delay(100);

        }

        /// <summary>
        /// Animates the bar to the given fraction, from 0 to 1, over 250 ms. Callers await it, so
        /// progress steps happen in order.
        /// </summary>
        public async Task UpdateProgressBar(Double percentage)
        {
            await ProgressBarUploading.ProgressTo(percentage, 250, Easing.Linear);
        }

        private void TestPhotoButton_OnClicked(object sender, EventArgs e)
        {
            // Opens the device camera with the given title.
            MediaPicker.CapturePhotoAsync(new MediaPickerOptions
            {
                Title = "Take Photograph",
            });

        }

        async void OfferQuit()
        {
            // Asks a yes/no question. Only Yes clears the saved in-progress test and leaves the
            // page; No keeps the user on the screen.
            var res = await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig().UseYesNo()
            .SetTitle("Confirm")
            .SetMessage("Are you sure you wish to cancel this test?"));
            if (res)
            {
                Preferences.Remove("CurrentSelfTest"); //Cleans data when no self-test in progress
                Navigation.PopAsync();
            }
        }
    }
}
