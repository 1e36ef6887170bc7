/*
 * Lets the user enter a location code and checks it against the location detail lookup before
 * moving the self-test forward. Once six or more characters are typed, the uppercased code is
 * looked up. On a match, the location and the next progress step are written to the shared
 * selfTest object and saved, and then the controller advances the stage. A button instead opens a
 * browser page and saves progress as "t2g".
 */
using System;
using Newtonsoft.Json;
using Acr.UserDialogs;
using Serilog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Logger = bridaNia.Helpers.Logger;
using bridaNia.Helpers;
using bridaNia.Api.Models;
using System.Threading.Tasks;

namespace bridaNia.Views.Patient.SelfTesting.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Component_RequestB2BLocation : ContentView
    {
        /// <summary>
        /// Both are supplied by the constructor; selfTest is changed and saved here, and controller
        /// is only told to advance.
        /// </summary>
        SelfTestController controller;
        SelfTest selfTest;
        public Component_RequestB2BLocation(SelfTestController _controller, SelfTest _selfTest)
        {
            InitializeComponent();
            controller = _controller;
            selfTest = _selfTest;
            InitPage();
        }

        public async void InitPage()
        {

        }

        /// <summary>
        /// Checks the code as the user types
        /// </summary>
        async void MaskedCode_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // A lookup runs whenever the text is six or more characters long; for example, typing
            // "ab12cd" sends "AB12CD".
            if(e.NewTextValue.Length >= 6)
            {
                maskedCode.Unfocus();
                await CheckForB2BLocationDetail(e.NewTextValue.ToUpper());
                return;
            }
        }

        void MaskedCode_OnFocused(System.Object sender, FocusEventArgs e)
        {
            // Hide placeholder
            maskedCode.Placeholder = "";
        }

        async Task<bool> CheckForB2BLocationDetail(string LocationCode)
        {
            UserDialogs.Instance.ShowLoading("Checking Location Code", MaskType.Black);
            Logger.DebugMsg("Checking Location Code");
            try
            {
                // Retrieve location and store in preferences
                var _LocationDetail = await SelfTestMethods.GetTestLocationDetailAsync(LocationCode);
                Logger.DebugMsg(" Location Detail:"+JsonConvert.SerializeObject(_LocationDetail));
                // The returned code must equal the uppercased input exactly, or the invalid-code
                // message is shown instead. A null result throws here and is handled by the catch.
                if (_LocationDetail.LocationCode == LocationCode)
                {
                    await SelfTestMethods.StoreLocationInPreferencesAsync(_LocationDetail);
                    // Hide loader
                    UserDialogs.Instance.HideLoading();
                    selfTest.Location = _LocationDetail;
                    // RequireOrderNumber decides which step the stage that follows will show.
                    if(selfTest.Location.RequireOrderNumber)
                    {
                        selfTest.TestProgress = "b2b_select_order_type";
                    } else
                    {
                        selfTest.TestProgress = "b2b_options";
                    }
                    
                    // The new progress is saved before the stage is advanced.
                    await SelfTestMethods.StoreSelftestInPreferencesAsync(selfTest);
                    UserDialogs.Instance.ShowLoading("Location Code OK", MaskType.Black);
                    await Task.Delay(1000);
                    UserDialogs.Instance.HideLoading();
					// Progress to next stage
					controller.ProgressSelfTestStage(false);
				}
                else
                {
                    UserDialogs.Instance.ShowLoading("Invalid code, please try again", MaskType.Black);
                    await Task.Delay(2000);
                    UserDialogs.Instance.HideLoading();
                }
                // True for both a match and a mismatch; false only when an exception was caught.
                return true;
            }
            catch (Exception ex)
            {
                // Any exception, from the lookup or from saving, ends here.
                UserDialogs.Instance.ShowLoading("An error occurred, please check your connectivity and try again.");
                await Task.Delay(2000);
                UserDialogs.Instance.HideLoading();
                return false;
            }
        }

        async void ButtonGotoT2GWebPage_OnClicked(object sender, EventArgs e)
        {
            // The page push is not awaited, so progress is set and saved while navigation
            // proceeds.
            Navigation.PushAsync(new BrowserPage("ElvaRix", await SystemMethods.FetchSystemUrlAsync("elvarix_url")));
            selfTest.TestProgress = "t2g";
            await SelfTestMethods.StoreSelftestInPreferencesAsync(selfTest);


        }
    }}
