/*
 * Code-behind for a cartridge-scanning view. It toggles a help panel, submits a computer-vision
 * result, starts photo capture after a camera permission check, and composes an SMS to support.
 * The handlers share state through the static Settings values (order number, barcode, patient
 * details, warning flags) and through the visibility of gridHelp, which decides what the support
 * SMS contains. Submission checks the connection and then branches on the status string from
 * ApiServices.SubmitCV. On success it notifies subscribers, uploads the captured image, stores its
 * URI and updates orders. Photo capture is handed to a new Component_Step1 instance on each click.
 */
using System;
using bridaNia.Helpers;
using bridaNia.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;
using Acr.UserDialogs;
using System.Net.NetworkInformation;
using System.Net.Http;
using static bridaNia.Helpers.Enums;
using System.Threading.Tasks;
using System.Linq;
using bridaNia.Services;
using bridaNia.Services.DataProvider;
using Newtonsoft.Json;
using bridaNia.Models.Login;
using Xamarin.Essentials;
using bridaNia.Views.Components.Popup;
using bridaNia.DAL;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Extensions;
using bridaNia.Views.Patient.SelfTesting.Filters;
using bridaNia.Views.Patient.SelfTesting.Components;
using Plugin.Media;
using Plugin.Media.Abstractions;

namespace bridaNia.Views.Patient.SelfTesting.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Component_ScanBarcode : ContentView
    {
        /// <summary>
        /// A failure in InitializeComponent is logged and not rethrown, so the view is still
        /// constructed even when its XAML did not load.
        /// </summary>
        public Component_ScanBarcode()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception e)
            {
                _ = ErrorHelper.LogError(e, "Exception 764");
            }
        }
        /// <summary>
        /// Returns the view to its non-help layout: gridHelp and the support detail elements are
        /// hidden and labelSupport is shown. Other handlers call this directly with placeholder
        /// arguments, so it must not depend on sender or e.
        /// </summary>
        private async void CloseHelpPopup_OnClicked(object sender, EventArgs e)
        {
            try
            {
                gridHelp.IsVisible = false;
                labelSupport.IsVisible = true;
                labelSupportNumber1.IsVisible = false;
                labelSupportNumber2.IsVisible = false;
                labelSupportNumber2.IsVisible = false;
                labelSupportName.IsVisible = false;
                labelSupportSurname.IsVisible = false;
                labelSupportDOB.IsVisible = false;
                labelSupportOrderNumber.IsVisible = false;
                slSupport1.IsVisible = false;
                slSupport2.IsVisible = false;
                slSupport3.IsVisible = false;
                slSupport4.IsVisible = false;
                btnContactSupport.IsVisible = true;
                labelCV.IsVisible = false;
                imgCartridge.IsVisible = false;
                btnTakePhoto.IsVisible = false;
                btnTryAgain.IsVisible = false;
                btnContactSupport.IsVisible = false;
            }
            catch (Exception ex)
            {
                _ = ErrorHelper.LogError(ex, "Exception 765");
            }
        }
        //SUBMIT CV
        private async void ButtonComputerVisionAPI_OnClicked(object sender, EventArgs e)
        {
            try
            {
                // Every network step below is gated on this check; when it returns false, only the
                // connection alert is shown.
                bool result = await ApiServices.CheckInternetConnection();
                if (result)
                {
                    // These two order numbers never reach SubmitCV. Instead an alert is shown, and
                    // after a 3 second wait the help panel and popup are closed and subscribers
                    // get "needRefresh2" with true.
                    if (Settings.OrderNumber == "ETEST" || Settings.OrderNumber == "TESTMDNE")
                    {
                        UserDialogs.Instance.Alert("It looks like you have already tested this cartridge");
                        await Task.Delay(3000);
                        CloseHelpPopup_OnClicked(sender, new EventArgs());
                        await Navigation.PopPopupAsync();
                        await Task.Delay(10);
                        MessagingCenter.Send<Object, bool>(this, "needRefresh2", true);
                    }
                    else
                    {
                        // Only "FAIL" and "EXPIRE" are handled specially; any other returned
                        // value, including null, takes the success branch.
                        var status = await ApiServices.SubmitCV();
                        if (status == "FAIL")
                        {
                            UserDialogs.Instance.Alert("Cannot add Order", "ERROR");
                        }
                        else if (status == "EXPIRE")
                        {
                            // On "EXPIRE" the popup is closed before the alert, and a new photo
                            // capture is then started through a new Component_Step1 instance so
                            // the user can scan a different cartridge.
                            CloseHelpPopup_OnClicked(sender, new EventArgs());
                            await Navigation.PopPopupAsync();
                            labelSupport.IsVisible = true;
                            UserDialogs.Instance.Alert("There are results on this cartridge already or the cartridge has exceeded its storage life of 24 hours. Please select and use a different cartridge and resubmit", "ERROR");
                            var mainPage = new Component_Step1();
                            await mainPage.TakePictureAsync();
                        }
                        else
                        {
                            CloseHelpPopup_OnClicked(sender, new EventArgs());
                            await Navigation.PopPopupAsync();
                            await Task.Delay(10);
                            // The loading indicator is shown only on iOS; if any later step
                            // throws, the catch block hides it.
                            if (Device.RuntimePlatform == Device.iOS)
                            {
                                UserDialogs.Instance.Loading();
                            }
                            // Subscribers are told to refresh before the upload starts, so the
                            // refresh does not wait for the upload or the order update.
                            MessagingCenter.Send<Object, bool>(this, "needRefresh", true);
                            // upload to azure storage
                            var result2 = await StorageServices.UploadImageAsync(bridaNia.Services.Consts.AzureContainerCV, Settings.CvImagePath, Settings.CvImageName);
                            Settings.CvImageFullPath = result2.NormalUri.AbsoluteUri;
                            //UPDATE ORDERS
                            await ApiServices.UpdateOrders();
                            //Remove warning
                            Settings.HasError3 = false;
                        }
                    }
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Internet Connection Lost!", "Sorry, cannot find Internet Connection, Please check connection and try again.", "OK");
                }
            }
            catch (Exception ex)
            {
                // Any failure in the submission path hides a loading indicator that may still be
                // showing and shows a generic error before the exception is logged.
                UserDialogs.Instance.HideLoading();
                UserDialogs.Instance.Alert("The submission could not be completed. Please check connection and try again.", "ERROR");
                await ErrorHelper.LogError(ex, "Exception 766");
            }
        }
        private async void ButtonScanQR_OnClicked(object sender, EventArgs e)
        {
            try
            {
                // The instance is used only to run TakePictureAsync2. The translation dictionary
                // is loaded first when the selected language is "EN".
                var mainPage = new Component_Step1();

                if (Settings.LanguageBTN == "EN")
                {
                    Translate.GetDictionary();
                }

                // Android and other platforms read the re-checked status differently. On Android,
                // anything other than Granted blocks capture. Elsewhere only Denied blocks it, so
                // a status such as Restricted or Limited still goes on to capture.
                if (Device.RuntimePlatform == Device.Android)
                {
                    var status = await Permissions.CheckStatusAsync<Permissions.Camera>();

                    if (status != PermissionStatus.Granted)
                    {
                        // The status returned by the request is replaced by a fresh check 200 ms
                        // later, and only that value decides the branch. Capture then waits a
                        // further 500 ms.
                        status = await Permissions.RequestAsync<Permissions.Camera>();
                        await Task.Delay(200);
                        status = await Permissions.CheckStatusAsync<Permissions.Camera>();

                        if (status != PermissionStatus.Granted)
                        {
                            UserDialogs.Instance.Alert("Camera permission has been denied, please grant and then relaunch the app.");
                        }
                        else
                        {
                            await Task.Delay(500);
                            await mainPage.TakePictureAsync2();
                        }
                    }
                    else
                    {
                        await mainPage.TakePictureAsync2();
                    }
                }
                else
                {
                    var status = await Permissions.CheckStatusAsync<Permissions.Camera>();

                    if (status != PermissionStatus.Granted)
                    {
                        status = await Permissions.RequestAsync<Permissions.Camera>();
                        await Task.Delay(200);
                        status = await Permissions.CheckStatusAsync<Permissions.Camera>();

                        if (status == PermissionStatus.Denied)
                        {
                            UserDialogs.Instance.Alert("Camera permission has been denied, please grant and then relaunch the app.");
                        }
                        else
                        {
                            await Task.Delay(500);
                            await mainPage.TakePictureAsync2();
                        }
                    }
                    else
                    {
                        await mainPage.TakePictureAsync2();
                    }
                }
            }
            catch (Exception ex)
            {
                // Hides any loading indicator left open by the capture flow before logging.
                await Task.Delay(10);
                UserDialogs.Instance.HideLoading();

                await ErrorHelper.LogError(ex, "Exception 767");
            }
        }
        private async void ButtonHelp_OnClicked(object sender, EventArgs e)
        {
            try
            {
                var mainPage = new Scan_Barcode_Page();

                // Switching to help mode: gridHelp is shown and labelSupport hidden. While
                // gridHelp is visible, the support SMS includes the patient details.
                gridHelp.IsVisible = true;
                labelSupport.IsVisible = false;
                labelSupportNumber1.IsVisible = false;
                labelSupportNumber2.IsVisible = false;
                labelSupportNumber2.IsVisible = false;
                labelSupportName.IsVisible = false;
                labelSupportSurname.IsVisible = false;
                labelSupportDOB.IsVisible = false;
                labelSupportOrderNumber.IsVisible = false;
                slSupport1.IsVisible = false;
                slSupport2.IsVisible = false;
                slSupport3.IsVisible = false;
                slSupport4.IsVisible = false;
                btnContactSupport.IsVisible = true;
                labelCV.IsVisible = false;
                imgCartridge.IsVisible = false;
                btnTakePhoto.IsVisible = false;
                btnTryAgain.IsVisible = false;
                btnContactSupport.IsVisible = false;

            }
            catch (Exception ex)
            {
                _ = ErrorHelper.LogError(ex, "Exception 770");
            }
        }

        private async void ButtonContactSupportNow_OnClicked(object sender, EventArgs e)
        {
            try
            {
                bool result = await ApiServices.CheckInternetConnection();
                if (result)
                {
                    if (Settings.LanguageBTN == "EN")
                    {
                        Translate.GetDictionary();
                    }

                    // The SMS is composed only when this first request returns Granted. If it does
                    // not, a second request is made. If that also fails, an alert is shown and the
                    // method returns. If that one succeeds, neither the alert nor the compose step
                    // runs on this click.
                    var status = await Permissions.RequestAsync<Permissions.Sms>();

                    if (status != PermissionStatus.Granted)
                    {
                        status = await Permissions.RequestAsync<Permissions.Sms>();

                        if (status != PermissionStatus.Granted)
                        {
                            await Application.Current.MainPage.DisplayAlert("Permission Needed", "This app needs SMS permission in order to open the correct screen.Please go to settings and enable SMS permission", "Ok");
                            return;
                        }
                    }
                    else
                    {
                        // The warning is logged and both error flags are set before the message is
                        // composed, so they stay set even if composing fails.
                        await ApiServices.UpdateLogWarning("Log_Warning2");
                        //Set flags to True
                        Settings.HasError1 = true;
                        Settings.HasError2 = true;

                        string[] SmsRecipients;
                        string userInfo = "";
                        if (gridHelp.IsVisible)
                        {
                            // Each field falls back to "N/A" when empty. For example, a null
                            // DateOfBirth gives "DOB: N/A", and a set value is written as
                            // dd/MM/yyyy. Without help mode, userInfo stays empty and a different
                            // recipient list is used.
                            userInfo = $" {Environment.NewLine} Cassette Barcode: {(string.IsNullOrEmpty(Settings.CartridgeBarcode) ? "N/A" : Settings.CartridgeBarcode)}" +
                                       $" {Environment.NewLine} Order Number: {(string.IsNullOrEmpty(Settings.OrderNumber) ? "N/A" : Settings.OrderNumber)}" +
                                       $" {Environment.NewLine} DOB: {(!Settings.DateOfBirth.HasValue ? "N/A" : Settings.DateOfBirth.Value.ToString("dd/MM/yyyy"))}" +
                                       $" {Environment.NewLine} Name: {(string.IsNullOrEmpty(Settings.UserName) ? "N/A" : Settings.UserName)}" +
                                       $" {Environment.NewLine} Surname: {(string.IsNullOrEmpty(Settings.UserSurname) ? "N/A" : Settings.UserSurname)}";
                            SmsRecipients = new string[3] { "07700 900 001", "07700 900 002", "07700 900 003" };
                        }
                        else
                        {
                            SmsRecipients = new string[3] { "07700 900 004", "07700 900 005", "07700 900 003" };
                        }
                        // Both branches assign three recipients, so the count check below passes
                        // for either list.
                        SmsMessage messageSMS = new SmsMessage("Some issues detected, please contact the patient. " + userInfo, SmsRecipients);
                        if (messageSMS.Recipients.Count() > 0)
                        {
                            // The returned task is read at once without awaiting. The help panel
                            // is closed and LogWarning2 set to 1 only if the task has already
                            // completed at that point.
                            var result2 = Sms.ComposeAsync(messageSMS);

                            if (result2.IsCompleted)
                            {
                                CloseHelpPopup_OnClicked(new object(), new EventArgs());
                                await Task.Delay(10);
                                Settings.LogWarning2 = 1;
                            }
                        }
                    }
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Internet Connection Lost!", "Sorry, cannot find Internet Connection, Please check connection and try again.", "OK");
                }
            }
            catch (Exception ex)
            {
                // Failures here are logged without awaiting, and no message is shown to the user.
                _ = ErrorHelper.LogError(ex, "Exception 8449");
            }
        }
    }
}
