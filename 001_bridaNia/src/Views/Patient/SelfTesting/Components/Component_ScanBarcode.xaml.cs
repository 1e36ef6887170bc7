/*
 * Moves a self-test past its barcode stage by getting a kit barcode in one of three ways. The
 * first is a server lookup built from the user's profile and order number. The second is a scanner
 * page that is handed this view. The third is a camera photo that is uploaded to storage and read
 * by an OCR request. The lookup and OCR routes feed into ValidateBarcode, which trims long input,
 * may check the code with the API and rejects reused codes. It then records the code on the shared
 * SelfTest, saves it to preferences and tells the controller to advance.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Acr.UserDialogs;
using bridaNia.Api.Models;
using bridaNia.Helpers;
using bridaNia.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Mobile;
using System.IO;
using System.Timers;

namespace bridaNia.Views.Patient.SelfTesting.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Component_ScanBarcode : ContentView
    {
        /// <summary>
        /// Receives ProgressSelfTestStage once a barcode has been accepted; it is set only by the
        /// constructor.
        /// </summary>
        private SelfTestController controller;
        /// <summary>
        /// Shared self-test state: read for the profile, order number and location settings, and
        /// written with the accepted barcode and progress.
        /// </summary>
        private SelfTest selfTest;

        public Component_ScanBarcode(SelfTestController _controller, SelfTest _selfTest)
        {
            InitializeComponent();
            this.controller = _controller;
            this.selfTest = _selfTest;

            // Starts the automatic lookup as soon as the view is built; the task is not awaited,
            // so the constructor returns before the API answers.
            DoManualBarcodeCheck();
        }

        /// <summary>
        /// Returns true whatever the lookup's outcome, so callers cannot tell a found barcode from
        /// a miss.
        /// </summary>
        private async Task<bool>DoManualBarcodeCheck()
        {
            await DoManualBarcodeCheckAsync();

            return true;
        }

        private async Task<bool> DoManualBarcodeCheckAsync()
        {
            try
            {
                // Ignore the time - use just YYYY-MM-DD 
                string dob = string.Format("{0:yyyy-MM-dd}", selfTest.UserProfile.DateOfBirth); // "2020-12-25";

                string name = selfTest.UserProfile.Name;
                string surname = selfTest.UserProfile.Surname;
                // Just the digits from the OrderNumber
                string kitId = Regex.Replace(selfTest.Data.OrderNumber, "[^0-9.]", "");

                // Sends the name, surname, date-only birth date and the order number reduced to
                // digits and dots; e.g. "ORD-12.34" becomes "12.34".
                TmManualBarcodeResponse managerResponse = await ApiService.CheckForManualBarcode(name, surname, dob, kitId);
                Console.WriteLine(String.Format("Manual barcode check {0}: {1}", managerResponse.Success, managerResponse.Data));
                // A successful response with empty Data counts as no match; only a non-empty
                // barcode is passed on for validation.
                if (managerResponse.Success && managerResponse.Data != "")
                {
                    // Take the barcode that was found
                    ValidateBarcode(managerResponse.Data);
                    // Returns once ValidateBarcode has been started; that method is async void, so
                    // validation may still be running.
                    return true;
                }
                else
                {
                    //  If identity cannot be determined  (False)
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from a missing profile or response, is reported as
                // false.
                return false;
            }

        }

        private async void ButtonScanQR_OnClicked(object sender, EventArgs e)
        {
            // Passes this view to the scanner page; the push is not awaited.
            Navigation.PushAsync(new XfBarcodeScannerTestPage(this));
        }

        public async void ValidateBarcode(string barcode)
        {
            //Just incase we get a barcode with more info, as scanning barcode from Azure Storage Queue URL was buggy
            if (barcode.Length > 30)
            {
                // New barcodes start with COV. If we find COV, everything from there on is the actual barcode we need
                int idx = barcode.IndexOf("COV");
                // Long input without "COV" is replaced by "ZZZ" plus a fresh GUID, which still
                // goes through the validation steps below.
                if (idx < 0)
                {
                    // Not a COVID barcode, so it's not valid.
                    barcode = "ZZZ" + Guid.NewGuid().ToString();

                }
                else
                {
                    //  Just renove to just get the ID
                    barcode = System.Text.RegularExpressions.Regex.Replace(barcode, @"[^A-Za-z0-9]+", "");

                    idx = barcode.IndexOf("COV");
                    barcode = barcode.Substring(idx, barcode.Length - idx);

                    Logger.DebugMsg("Barcode:" + barcode);
                }
            }

            //Let's hit the API to see if the barcode is valid
            UserDialogs.Instance.ShowLoading("Validating Barcode", MaskType.Black);
            // Defaults to valid, so locations with ValidateBarcode off go straight to the reuse
            // check.
            bool barcodeIsValid = true;
            if (selfTest.Location.ValidateBarcode)
            {
                barcodeIsValid = await ApiService.ValidateBarcode(barcode).ConfigureAwait(true);

                if (!barcodeIsValid)
                {
                    Logger.DebugMsg("Barcode Validation Failed");
                    // On failure the loading overlay doubles as a two-second message; nothing is
                    // recorded and the user stays on this step.
                    UserDialogs.Instance.ShowLoading("Barcode Validation Failed", MaskType.Black);
                    await Task.Delay(2000);
                    UserDialogs.Instance.HideLoading();
                }
            }

            // The reuse check runs for every barcode that passed or skipped validation; a used
            // barcode returns before selfTest is changed.
            if (barcodeIsValid)
            {
                //check if this barcode has previously been used
                if (await ApiService.HasBarcodeAlreadyBeenUsed(barcode).ConfigureAwait(true))
                {
                    UserDialogs.Instance.ShowLoading("Barcode used previously. Please check with support.", MaskType.Black);
                    await Task.Delay(2000);
                    UserDialogs.Instance.HideLoading();
                    return;
                }

                // The barcode and progress are set before the preferences save, so the stored
                // self-test already shows barcode_valid when the controller advances.
                selfTest.Data.Barcode = barcode;
                selfTest.TestProgress = "barcode_valid";
                UserDialogs.Instance.ShowLoading("Barcode OK");
                await Task.Delay(1000);
                UserDialogs.Instance.HideLoading();
                await SelfTestMethods.StoreSelftestInPreferencesAsync(selfTest);
                // Runs only after the save has completed.
                controller.ProgressSelfTestStage(false);
            }
        }

        private async void CloseHelpPopup_OnClicked(object sender, EventArgs e)
        {
            // Animates the popup closed before hiding it, resets the buttons to the photo option
            // and repeats the automatic lookup.
            await gridHelp.ScaleTo(0.0, 150, Easing.CubicOut);
            gridHelp.IsVisible = false;
            btnTryAgain.IsVisible = false;
            btnContactSupport.IsVisible = false;
            btnTakePhoto.IsVisible = true;

            DoManualBarcodeCheck();
        }

        // Checking it popup:
        private async void ButtonHelp_OnClicked(object sender, EventArgs e)
        {
            // Resets the popup to photo mode, showing the cartridge image and photo button and
            // hiding every support element that ButtonContactSupportNow_OnClicked may have shown.
            labelSupportNumber1.IsVisible = false;
            labelSupportNumber2.IsVisible = false;
            slSupport1.IsVisible = false;
            slSupport2.IsVisible = false;
            slSupport3.IsVisible = false;
            slSupport4.IsVisible = false;
            btnTryAgain.IsVisible = false;
            btnContactSupport.IsVisible = false;
            btnTakePhoto.IsVisible = true;
            labelSupport.IsVisible = false;
            labelCV.IsVisible = true;
            imgCartridge.IsVisible = true;
            labelSupportAfter.IsVisible = false;
            bv1.IsVisible = false;
            bv2.IsVisible = false;

            // Fills the support labels with the same details the manual lookup sends, in the same
            // date-only format.
            labelSupportName.Text = selfTest.UserProfile.Name;
            labelSupportSurname.Text = selfTest.UserProfile.Surname;
            labelSupportOrderNumber.Text = selfTest.Data.OrderNumber;
            labelSupportDOB.Text = string.Format("{0:yyyy-MM-dd}", selfTest.UserProfile.DateOfBirth);

            // Hiding, zeroing the scale and then showing makes the popup grow from nothing each
            // time it opens.
            gridHelp.IsVisible = false;
            gridHelp.Scale = 0;
            gridHelp.IsVisible = true;
            await gridHelp.ScaleTo(1.0, 150, Easing.CubicOut);

        }

        private void ButtonComputerVisionAPI_OnClicked(object sender, EventArgs e)
        {
            TakePhotoAndOcr();
        }

        private async void TakePhotoAndOcr()
        {
            try
            {
                // Initialises the media plugin before the camera checks; without a camera or photo
                // support the method returns silently.
                await Plugin.Media.CrossMedia.Current.Initialize().ConfigureAwait(true);

                if (!Plugin.Media.CrossMedia.Current.IsCameraAvailable || !Plugin.Media.CrossMedia.Current.IsTakePhotoSupported)
                {
                    return;
                }

                var file = "";
                // Requests a large photo under a fixed directory and name, capped at 4096 on a
                // side and without rotation.
                var photo = await Plugin.Media.CrossMedia.Current.TakePhotoAsync(
                      new Plugin.Media.Abstractions.StoreCameraMediaOptions
                      {
                          Directory = "bridaNiaBarcode",
                          Name = "bridaNiaBarcodeCheck.png",
                          RotateImage = false,
                          PhotoSize = Plugin.Media.Abstractions.PhotoSize.Large,
                          MaxWidthHeight = 4096

                      }).ConfigureAwait(true);

                file = photo.Path;

                var finfo = new FileInfo(file);
                Console.WriteLine(String.Format("File Size: {0} bytes", finfo.Length));
                UserDialogs.Instance.ShowLoading("Uploading image", MaskType.Black);
                // UploadBarcodeImage returns "" on failure, so any result not starting with "http"
                // counts as a failed upload.
                var azureURL = await UploadBarcodeImage(file).ConfigureAwait(true);

                // Up to two more attempts follow, each after 500 ms, so there are at most three
                // uploads before the URL is used as it stands.
                if (!azureURL.ToLower().StartsWith("http"))
                {
                    await Task.Delay(500);
                    azureURL = await UploadBarcodeImage(file);
                    
                    if (!azureURL.ToLower().StartsWith("http"))
                    {
                        await Task.Delay(500);
                        azureURL = await UploadBarcodeImage(file);
                    }
                }
                Console.WriteLine(azureURL);
                // Appends a fixed query string to the returned URL before it is sent for OCR.
                azureURL = azureURL + "?sp=r&st=2021-08-17T10:49:14Z&se=2031-08-17T18:49:14Z&spr=https&sv=2020-08-04&sr=c&sig=<SAS_SIGNATURE>";

                // Not awaited; the OCR step shows its own progress and outcome.
                GetAndActionBarcodeFromOcr(azureURL);
            }
            catch (Exception exception)
            {
            }
        }

        private async void GetAndActionBarcodeFromOcr(string url)
        {
            UserDialogs.Instance.ShowLoading("Verifying image", MaskType.Black);
            var barcodeDetected = "";
            await Task.Delay(2000);
            try
            {               
                barcodeDetected = await ApiService.RequestOcr(url);
                
                // An empty result swaps the photo button for Try Again and Contact Support.
                if (barcodeDetected == "")
                {
                    Console.WriteLine(barcodeDetected);
                    UserDialogs.Instance.ShowLoading("Unable to verify barcode", MaskType.Black);
                    await Task.Delay(2000);
                    UserDialogs.Instance.HideLoading();
                    btnTakePhoto.IsVisible = false;
                    btnTryAgain.IsVisible = true;
                    btnContactSupport.IsVisible = true;
                    return;
                }

                UserDialogs.Instance.ShowLoading("Barcode has been detected", MaskType.Black);
                await Task.Delay(1500);
                UserDialogs.Instance.HideLoading();
                // Goes through ValidateBarcode, so long OCR output is cut down to its COV part
                // there.
                ValidateBarcode(barcodeDetected);
            }
            catch (Exception ex)
            {
                // Any error shows a two-second message and leaves the buttons unchanged.
                UserDialogs.Instance.ShowLoading("An error occurred during verification of your image. Please try again.", MaskType.Black);
            await Task.Delay(2000);
            UserDialogs.Instance.HideLoading();
            }
        }

        private async Task<string> UploadBarcodeImage(string fileName)
        {
            try
            {
                // A new uploader is made on each call; any exception becomes "", which
                // TakePhotoAndOcr treats as a failed upload.
                AzureSelfTestStorage storageUploader = new AzureSelfTestStorage();
                return await storageUploader.UploadImage(fileName);          
            }
            catch (Exception exception)
            {
                return "";
            }
        }

        private void ButtonContactSupportNow_OnClicked(object sender, EventArgs e)
        {
            // Switches the popup to support mode by hiding the action buttons and photo guidance
            // and showing the support numbers, contact rows and separators; ButtonHelp_OnClicked
            // reverses this.
            btnTakePhoto.IsVisible = false;
            btnTryAgain.IsVisible = false;
            btnContactSupport.IsVisible = false;
            imgCartridge.IsVisible = false;
            labelSupport.IsVisible = true;
            labelCV.IsVisible = false;
            labelSupportNumber1.IsVisible = true;
            labelSupportNumber2.IsVisible = true;
            slSupport1.IsVisible = true;
            slSupport2.IsVisible = true;
            slSupport3.IsVisible = true;
            slSupport4.IsVisible = true;
            labelSupportAfter.IsVisible = true;
            bv1.IsVisible = true;
            bv2.IsVisible = true;
        }
    }
}
