/*
 * Verifies a mobile number inside a self-test flow. When the view is built, it forms an
 * international number from the self-test's country and phone, requests a code for it and keeps
 * the returned value. When four or more characters are entered, the entry is compared to that
 * value after a short pause. The result is then written to TestProgress, the self-test is saved to
 * preferences, and the controller moves the flow on.
 */
using bridaNia.Api.Models;
using bridaNia.Helpers;
using PhoneNumbers;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using XamarinCountryPicker.Models;
using XamarinCountryPicker.Utils;

namespace bridaNia.Views.Patient.SelfTesting.Components
{
    public partial class Component_2FA : ContentView
    {
        /// <summary>
        /// Owns stage progression and is told to advance once a check finishes.
        /// </summary>
        private SelfTestController controller;
        /// <summary>
        /// Its Data supplies country, phone and appointment type. On success it is replaced by the
        /// object the controller returns.
        /// </summary>
        private SelfTest selfTest;

        public Component_2FA(SelfTestController _controller, SelfTest _selfTest)
        {
            InitializeComponent();
            controller = _controller;
            selfTest = _selfTest;
            InitPage();
        }

        public async void InitPage()
        {
            Request2FA();
        }

        private async void ConstructNumber()
        {
            CountryModel c = new CountryModel();
            c = CountryUtils.GetCountryModelByName(selfTest.Data.Country);
            // TrimStart removes every leading zero. With country code 44 and phone "07700", the
            // result is "+447700".
            string num = selfTest.Data.Phone.TrimStart('0');
            _mobileNumberToVerify = "+" + c.CountryCode + num;
        }

        string _mobileNumberToVerify = "";
        string _code = "";
        private async void Request2FA()
        {
            maskedCode2FA.Text = "";
            maskedCode2FA.Unfocus();
            ConstructNumber();
            // The returned value is kept and later compared directly with the entered text.
            _code = await UserMethods.RequestMobile2FAAsync(_mobileNumberToVerify);
        }

        private void MaskedCode2FA_OnFocused(object sender, FocusEventArgs e)
        {
            maskedCode2FA.Placeholder = "";
        }

        private async void MaskedCode2FA_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // This runs on every change that leaves four or more characters, so each further
            // keystroke starts another check.
            if(e.NewTextValue.Length >= 4)
            {
                maskedCode2FA.Unfocus();
                lblStatus.TextColor = Color.FromHex("#143D69");
                lblStatus.Text = "Verifying your number";
                try
                {
                    await Task.Delay(2000);

                    // This is an exact string match; any difference takes the failure branch.
                    if (_code == e.NewTextValue)
                    {
                        // These three appointment types get a different progress value; otherwise
                        // both branches do the same steps.
                        if (selfTest.Data.AppointmentType == "FitToFlyReturn" || selfTest.Data.AppointmentType == "FitToFlyDepart" || selfTest.Data.AppointmentType == "Day2LateralFlow")
                        {
                            lblStatus.Text = "Your number has been verified. Thank you!";
                            await Task.Delay(2000);
                            selfTest.TestProgress = "2fa_ok_goto_supp";
                            // Progress is saved before the profile update and again after it, so
                            // the verified state is stored even if the update throws.
                            await SelfTestMethods.StoreSelftestInPreferencesAsync(selfTest);
                            selfTest = await controller.UpdateSubProfileIfChanged(selfTest);
                            await SelfTestMethods.StoreSelftestInPreferencesAsync(selfTest);
                            controller.ProgressSelfTestStage();
                        }
                        else
                        {
                            lblStatus.Text = "Your number has been verified. Thank you!";
                            await Task.Delay(2000);
                            selfTest.TestProgress = "2fa_ok";
                            await SelfTestMethods.StoreSelftestInPreferencesAsync(selfTest);
                            selfTest = await controller.UpdateSubProfileIfChanged(selfTest);
                            await SelfTestMethods.StoreSelftestInPreferencesAsync(selfTest);
                            controller.ProgressSelfTestStage();
                        }
                    }
                    else
                    {
                        lblStatus.TextColor = Color.Maroon;
                        lblStatus.Text = "Mobile Number Verification failed. Please check your number and try again";
                        await Task.Delay(2000);
                        // A failed match still advances the stage, with this progress value, and
                        // the profile update is skipped.
                        selfTest.TestProgress = "userdetails_2fa_failed";
                        await SelfTestMethods.StoreSelftestInPreferencesAsync(selfTest);
                        controller.ProgressSelfTestStage();
                    }
                }
                catch (Exception ex)
                {
                    // Only the message changes here; progress and stage are left as they were.
                    lblStatus.TextColor = Color.Maroon;
                    lblStatus.Text = "Something went wrong while verifying your number. Please try again";

                }
            }            
        }
    }
}
