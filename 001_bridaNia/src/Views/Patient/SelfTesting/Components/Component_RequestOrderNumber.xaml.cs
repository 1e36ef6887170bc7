/*
 * Collects an order or reference number from two masked fields, checks it with the API and moves
 * the self-test to its next stage. The constructor stores the controller and the shared SelfTest,
 * then changes the heading text for a B2C Day2LateralFlow test. The confirm button runs
 * ValidatingOrderNumber, which joins and cleans the input, validates it, looks up the test
 * location, compares appointment types and writes the results into the SelfTest. Each navigation
 * path sets TestProgress, saves the SelfTest to preferences through SelfTestMethods, and only then
 * calls ProgressSelfTestStage(false). Failures show an error grid that the retry button hides.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using bridaNia.Api.Models;
using bridaNia.Helpers;
using bridaNia.Services;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;

namespace bridaNia.Views.Patient.SelfTesting.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Component_RequestOrderNumber : ContentView
    {
        /// <summary>
        /// Used to move to whichever stage TestProgress names once the SelfTest has been saved.
        /// </summary>
        private SelfTestController controller;
        /// <summary>
        /// Shared test state that validation reads and changes: AppointmentType, TesterType, Data
        /// fields, Location, PassportRequired and TwelveDigitReference.
        /// </summary>
        private SelfTest selfTest;
        
        /// <summary>
        /// InitializeComponent must run before InitPage, because InitPage writes to labels that the
        /// XAML creates.
        /// </summary>
        public Component_RequestOrderNumber(SelfTestController _controller, SelfTest _selfTest)
        {
            InitializeComponent();
            this.controller = _controller;
            this.selfTest = _selfTest;
            InitPage();
        }
        public async void InitPage()
        {
            ConfigureForDay2IfRequired();
        }

        private async void ConfigureForDay2IfRequired()
        {
            // Only a Day2LateralFlow test by a B2C tester gets the reference-number wording. Every
            // other case keeps the heading and description set in the XAML.
            if (selfTest.Data.AppointmentType == "Day2LateralFlow" && selfTest.TesterType=="B2C")
            {
                labelHeading.Text = "REFERENCE NUMBER REQUIRED";
                labelDescription.Text = "Your reference number is required. Please locate the 12 digit reference number which was emailed to you and provide it below.";

            }
        }

        private void ButtonConfirmOrderNumber_OnClicked(object sender, EventArgs e)
        {
            ValidatingOrderNumber();
        }
        
        private async void ValidatingOrderNumber()
        {
            try
            {
                // Null text counts as empty, so the length check cannot throw. The lengths include
                // any spaces or '#' characters, because those are stripped only afterwards. Fewer
                // than 7 characters in the numeric part or fewer than 4 in the alpha part stops
                // validation.
                if ((maskedOrderNumberNum.Text ?? "").Length < 7 || (maskedOrderNumberAlpha.Text ?? "").Length < 4)
                {

                    if(selfTest.Data.AppointmentType == "Day2LateralFlow")
                    {
                        // ShowLoading serves here as a timed message: it stays up for 3 seconds
                        // and is then hidden.
                        UserDialogs.Instance.ShowLoading("Please enter a valid reference number", MaskType.Black);
                    }
                    else
                    {
                        UserDialogs.Instance.ShowLoading("Please enter a valid order number", MaskType.Black);
                    }
                    await Task.Delay(3000);
                    UserDialogs.Instance.HideLoading();
                    return;
                }

                // Trim removes spaces and '#' only at the ends of each part, and the Replace calls
                // below remove inner spaces and hyphens. For example, "123-4567 " and "ab cd#"
                // become "1234567ABCD".
                string orderNumber = maskedOrderNumberNum.Text.ToUpper().Trim(' ','#')+ maskedOrderNumberAlpha.Text.ToUpper().Trim(' ', '#');
                orderNumber = orderNumber.Replace(" ", "");
                orderNumber = orderNumber.Replace("-", "");
                orderNumber = orderNumber.ToUpper();

                Logger.DebugMsg("Validating Order Number:" + orderNumber);
                if (selfTest.TesterType == "B2B")
                {
                    UserDialogs.Instance.ShowLoading("Checking order number", MaskType.Black);
                }
                else
                {   
                    if (selfTest.Data.AppointmentType == "Day2LateralFlow")
                    {
                        UserDialogs.Instance.ShowLoading("Checking reference number", MaskType.Black);
                    }
                    else
                    { 
                        UserDialogs.Instance.ShowLoading("Checking order number", MaskType.Black);
                    }
                }
                // The entered number is sent in orderNumber, with Reference left empty.
                var validationResult = await ApiService.ValidateOrderNumberOrReference(new TmOrderOrReferenceValidation(){ 
                    orderNumber=orderNumber,
                    Reference=""
                });
                Logger.DebugMsg("ValidatingOrderResult:" + JsonConvert.SerializeObject(validationResult));
                if (validationResult.Success == true)
                {
                    // Only B2B takes the server's appointment type before the comparison further
                    // down. Other testers keep the purpose they selected, so a mismatch is caught.
                    if (selfTest.TesterType == "B2B")
                    {
                        selfTest.Data.AppointmentType = validationResult.Data.AppointmentType;
                    }
                    
                    // The fetched location is applied only when one is returned with a non-empty
                    // LocationCode; otherwise the previous Location stays. Data.LocationCode is
                    // later set from the validation result anyway.
                    var thisLocation = await ApiService.GetTestLocation(validationResult.Data.LocationCode);
                    if (thisLocation != null)
                    {
                        if (!string.IsNullOrEmpty(thisLocation.LocationCode))
                        {
                            selfTest.Data.LocationCode = thisLocation.LocationCode;
                            selfTest.Location = thisLocation;
                        }
                    }

                    if (selfTest.TesterType == "B2B")
                    {
                        selfTest.Data.AppointmentType = validationResult.Data.AppointmentType;
                    }

                    // PassportRequired is set for these three types and is not reset to false
                    // here.
                    if (selfTest.Data.AppointmentType == "FitToFlyReturn"
                                || selfTest.Data.AppointmentType == "FitToFlyDepart"
                                || selfTest.Data.AppointmentType == "Day2LateralFlow")
                    {
                        selfTest.PassportRequired = true;
                    }


                    // For B2B this matches, since AppointmentType was just copied from the server.
                    // For other testers a different server type takes the mismatch branch.
                    if (validationResult.Data.AppointmentType == selfTest.Data.AppointmentType)
                    {
                        if (selfTest.TesterType == "B2B")
                        {
                            UserDialogs.Instance.ShowLoading("Order Number OK", MaskType.Black);
                        }
                        else
                        {
                            if (selfTest.Data.AppointmentType == "Day2LateralFlow")
                            {
                                UserDialogs.Instance.ShowLoading("Reference Number OK", MaskType.Black);
                            }
                            else
                            {
                                UserDialogs.Instance.ShowLoading("Order Reference Number OK", MaskType.Black);
                            }
                        }

                        selfTest.Data.OrderNumber = orderNumber;
                        selfTest.Data.AppointmentType = validationResult.Data.AppointmentType;
                        selfTest.Data.LocationCode = validationResult.Data.LocationCode;
                        // TestId is cleared first so that an earlier value cannot carry over. If
                        // TestIds is null, TestId stays empty and the flow continues. An empty
                        // list stops with the "no tests" error and saves nothing.
                        selfTest.Data.TestId = "";
                        if (validationResult.Data.TestIds != null)
                        {
                            if (validationResult.Data.TestIds.Count > 0)
                            {
                                selfTest.Data.TestId = validationResult.Data.TestIds.First();
                            }
                            else
                            {
                                UserDialogs.Instance.HideLoading();
                                labelResult1.Text = "ORDER - " + orderNumber.ToUpper();
                                labelResult2.Text = "NO TESTS AVAILABLE";
                                labelResult3.Text = "According to our records this order has been completed and no tests remain.";
                                gridOrderNumberError.IsVisible = true;
                                return;
                            }
                        }

                        // The server's reference is used when one is given, but a Day2LateralFlow
                        // test then replaces it with the number that was entered.
                        if (!string.IsNullOrEmpty(validationResult.Data.TwelveDigitReference))
                        {
                            selfTest.TwelveDigitReference = validationResult.Data.TwelveDigitReference;
                        }

                        if (selfTest.Data.AppointmentType == "Day2LateralFlow")
                        {
                            selfTest.TwelveDigitReference = orderNumber;
                        }

                        // The 1.5 second wait keeps the "OK" message visible before navigation.
                        await Task.Delay(1500);
                        UserDialogs.Instance.HideLoading();

                        // "userdetails" is stored before the controller advances, so the saved
                        // progress matches the next screen.
                        selfTest.TestProgress = "userdetails";
                        await SelfTestMethods.StoreSelftestInPreferencesAsync(selfTest);
                        controller.ProgressSelfTestStage(false);

                        return;
                    }
                    else
                    {
                        // A mismatch sends the user back to the options screen for their tester
                        // type, and that progress is saved.
                        UserDialogs.Instance.ShowLoading("This order number doesn't appear to match the purpose of your test. Please try again.");
                        await Task.Delay(3000);

                        if (selfTest.TesterType == "B2B")
                        {
                            selfTest.TestProgress = "b2b_options";
                        }
                        else
                        {
                            selfTest.TestProgress = "b2c_options";
                        }
                        UserDialogs.Instance.HideLoading();
                        await SelfTestMethods.StoreSelftestInPreferencesAsync(selfTest);
                        controller.ProgressSelfTestStage(false);
                        return;
                    }
                }
                else
                {
                    // An unsuccessful validation changes no SelfTest state. The error grid stays
                    // visible until Retry hides it.
                    if (selfTest.Data.AppointmentType == "Day2LateralFlow")
                    {
                        UserDialogs.Instance.HideLoading();
                        labelResult1.Text = "ORDER - " + orderNumber.ToUpper();
                        labelResult2.Text = "REFERENCE NUMBER FAILED VALIDATION";
                        labelResult3.Text = "Please check yor reference number and try again.";
                        gridOrderNumberError.IsVisible = true;
                    }
                    else
                    {
                        UserDialogs.Instance.HideLoading();
                        labelResult1.Text = "ORDER - " + orderNumber.ToUpper();
                        labelResult2.Text = "ORDER NUMBER INCORRECT";
                        labelResult3.Text = "This order cannot be found. Check your confirmation email and re-enter the full order number.";
                        gridOrderNumberError.IsVisible = true;
                    }

                    await Task.Delay(3000);
                    UserDialogs.Instance.HideLoading();
                    return;
                }
            }
            catch (Exception exception)
            {
                // An exception here, from an API call or from storage, is logged and shown for 3
                // seconds. SelfTest fields set before the failure keep their new values.
                Logger.Exception(exception, "ValidatingOrder()");
                UserDialogs.Instance.ShowLoading("An error occurred, please check your order number and try again.");
                await Task.Delay(3000);
                UserDialogs.Instance.HideLoading();
            }
        }
        
        /// <summary>
        /// Skips order-number entry and saves "location_required" as the next stage before
        /// advancing.
        /// </summary>
        private async void ButtonGotoLocationCode_OnClicked(object sender, EventArgs e)
        {
            selfTest.TestProgress = "location_required";
            await SelfTestMethods.StoreSelftestInPreferencesAsync(selfTest);
            controller.ProgressSelfTestStage(false);
        }
        
        /// <summary>
        /// Retry only hides the error grid, and the entered text stays in both fields for editing.
        /// </summary>
        private void ButtonRetryOrderNumber_OnClicked(object sender, EventArgs e)
        {
            gridOrderNumberError.IsVisible = false;
        }
    }
}
