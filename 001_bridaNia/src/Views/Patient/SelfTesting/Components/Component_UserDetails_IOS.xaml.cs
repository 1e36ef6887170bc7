/*
 * Collects a self-test user's street, city, postcode, mobile number, country, passport number and,
 * for some appointment types, ethnicity, then writes them into the shared SelfTest. The
 * constructor stores the controller and SelfTest first, then prefills the fields from the user's
 * profile, from stored preferences or from earlier SelfTest data, depending on TestProgress.
 * Countries are picked from a popup list that is built once into a static list and reused. On
 * continue, the input is validated and copied into selfTest.Data. A TestProgress value is then
 * chosen by whether the phone or country differ from the profile, and it is saved to preferences
 * before the controller advances the stage.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Acr.UserDialogs;
using XamarinCountryPicker.Models;
using XamarinCountryPicker.Utils;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using bridaNia.Api.Models;
using bridaNia.Helpers;
using Syncfusion.XForms.TextInputLayout;
using Newtonsoft.Json;

namespace bridaNia.Views.Patient.SelfTesting.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Component_UserDetails_IOS : ContentView
    {
        private SelfTestController controller;
        private SelfTest selfTest;
        /// <summary>
        /// Static, so every instance shares one list; InitCountriesAsync fills it the first time
        /// the popup opens and only reuses it after that.
        /// </summary>
        public static List<CountryModel> _countries;
        /// <summary>
        /// The country last set through SetCountry; it is bound to the country selector and read on
        /// continue to fill Data.Country.
        /// </summary>
        public CountryModel _country;
        private string _prevPhone = "-1";
        private string _prevCountry = "-1";
        private bool _CountryDisabledTemporarily = false;

        public Component_UserDetails_IOS(SelfTestController _controller, SelfTest _selfTest)
        {
            InitializeComponent();
            // Each country row in the popup list is drawn with the template from
            // CountryCellTemplate.
            lvCountries.ItemTemplate = new DataTemplate(new CountryCellTemplate().LoadDataTemplate);   
            controller = _controller;
            selfTest = _selfTest;
            // This runs after controller and selfTest are assigned because the prefill reads
            // selfTest.
            InitPage();
        }

        public async void InitPage()
        {
            PopulateUserDetails();
        }

        async void ButtonCountryiOS_OnClicked(object sender, EventArgs e)
        {
            // The list's ItemsSource is set before the popup grows, so the rows are already there
            // when it appears.
            await InitCountriesAsync();
            OpenCountryPopup();
        }

        private async void OpenCountryPopup()
        {
            // Scale is reset to 0 before the grid is made visible, so the popup grows from nothing
            // over 250 ms instead of flashing at full size.
            gridCountries.Scale = 0;
            gridCountries.IsVisible = true;
            await gridCountries.ScaleTo(1, 250, Easing.CubicOut);
        }

        async void CloseCountryPopup()
        {
            // The grid is hidden only after the shrink animation ends; callers do not wait for
            // this, because the method is async void.
            await gridCountries.ScaleTo(0, 250, Easing.CubicOut);
            gridCountries.IsVisible = false;
        }

        private async void SetCountry(string countryName)
        {
            // Only an empty string falls back to United Kingdom; a null name is passed to the
            // lookup unchanged.
            if (countryName == "") countryName = "United Kingdom";
            
            // temporarily disable country selector
            slCountryiOS.BindingContext = null;

            _country = CountryUtils.GetCountryModelByName(countryName);

            // re-enable country selector
            slCountryiOS.BindingContext = _country;
        }

        private void LvCountries_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing SelectedItem below raises this event a second time with no selection; this
            // return ends that second call.
            if (lvCountries.SelectedItem == null) return;
            var c = (CountryModel)lvCountries.SelectedItem;
            // Clearing the selection lets the same country be tapped again the next time the popup
            // opens.
            lvCountries.SelectedItem = null;

            SetCountry(c.CountryName);
            CloseCountryPopup();
        }

        private async Task<bool> InitCountriesAsync()
        {
            // The list is built once by looking up each ISO 3166 entry by its English name,
            // keeping the order of that list.
            if (_countries == null)
            {
                _countries = new List<CountryModel>();
                var countriesIso = CountryUtils.GetCountriesByIso3166();
                foreach (var country in countriesIso)
                {
                    var c = CountryUtils.GetCountryModelByName(country.EnglishName);
                    _countries.Add(c);
                }
            }
            // ItemsSource is set on every call, even when the cached list is reused.
            lvCountries.ItemsSource = _countries;
            return true;
        }

        void CloseCountryPopup_OnClicked(object sender, EventArgs e)
        {
            CloseCountryPopup();
        }

        private async void ButtonUserDetailsContinueiOS_OnClicked(object sender, EventArgs e)
        {
            if(await CheckUserDetailsValidation() == true)
            {
                selfTest.Data.City = entryCityiOS.Text;
                selfTest.Data.Address = entryStreetiOS.Text;
                selfTest.Data.Postcode = entryPostalCodeiOS.Text;
                selfTest.Data.Phone = entryMobileNumberiOS.Text;
                // _country is whatever SetCountry last set, either from the prefill or from the
                // popup.
                selfTest.Data.Country = _country.CountryName;
                selfTest.Data.PassportNumber = entryPassportiOS.Text;
                if(selfTest.Data.AppointmentType == "FitToFlyReturn" 
                || selfTest.Data.AppointmentType == "FitToFlyDepart"
                || selfTest.Data.AppointmentType == "Day2LateralFlow")
                {
                    // Validation has already required an ethnicity index above 0, so a picker item
                    // is selected here.
                    selfTest.Data.Ethnicity = ethnicityPickeriOS.SelectedItem.ToString();
                }
                // A changed phone or country moves to the "2fa" stage. The progress is saved to
                // preferences before the controller advances, so the saved state matches the next
                // stage.
                if (selfTest.Data.Phone != selfTest.UserProfile.Phone
                || selfTest.Data.Country != selfTest.UserProfile.Country)
                {
                    selfTest.TestProgress = "2fa";
                    await SelfTestMethods.StoreSelftestInPreferencesAsync(selfTest);
                    controller.ProgressSelfTestStage(false);
                }
                else
                {
                    if(selfTest.Data.AppointmentType == "FitToFlyReturn" 
                    || selfTest.Data.AppointmentType == "FitToFlyDepart"
                    || selfTest.Data.AppointmentType == "Day2LateralFlow")
                    {
                        // The SelfTest is saved with the new progress before the profile update,
                        // then saved again with the object that UpdateSubProfileIfChanged returns.
                        UserDialogs.Instance.ShowLoading("Updating");
                        selfTest.TestProgress = "2fa_ok_goto_supp";
                        await SelfTestMethods.StoreSelftestInPreferencesAsync(selfTest);
                        selfTest = await controller.UpdateSubProfileIfChanged(selfTest);
                        
                        await SelfTestMethods.StoreSelftestInPreferencesAsync(selfTest);
                        // The short delay keeps the loading dialog on screen briefly before it
                        // hides and the stage moves on.
                        await Task.Delay(500);
                        UserDialogs.Instance.HideLoading();
                        controller.ProgressSelfTestStage(false);
                    }
                    else
                    {
                        UserDialogs.Instance.ShowLoading("Initializing Testing Process");
                        selfTest.TestProgress = "2fa_ok";
                        await SelfTestMethods.StoreSelftestInPreferencesAsync(selfTest);
                        selfTest = await controller.UpdateSubProfileIfChanged(selfTest);
                        
                        await SelfTestMethods.StoreSelftestInPreferencesAsync(selfTest);
                        // The same sequence as above with a different progress value, "2fa_ok",
                        // and a longer one-second delay under a second loading message.
                        UserDialogs.Instance.ShowLoading("Starting Test");
                        await Task.Delay(1000);
                        UserDialogs.Instance.HideLoading();
                        controller.ProgressSelfTestStage(false);
                    }
                }
            }
        }

        private async Task<bool> CheckUserDetailsValidation()
        {           
            // Every check runs, so the label ends up with the message of the last failing check,
            // in the order ethnicity, mobile, postcode, address, passport. For example, an
            // 8-character mobile and an empty postcode show only the postcode message.
            bool valid = true;

            if(selfTest.Data.AppointmentType == "FitToFlyReturn" 
                || selfTest.Data.AppointmentType == "FitToFlyDepart"
                || selfTest.Data.AppointmentType == "Day2LateralFlow")
            {
                // Index 0 counts as no choice, just like -1.
                if(ethnicityPickeriOS.SelectedIndex <= 0)
                {
                    valid = false;
                    lblValidationiOS.Text = "Please select your ethnicity";
                }
            }
            // Null text counts as length 0, so an untouched field fails; a mobile number needs at
            // least 9 characters.
            if((entryMobileNumberiOS.Text?.Length ?? 0)<9)
            {
                valid = false;
                lblValidationiOS.Text = "Please supply your mobile number";
            }
            if((entryPostalCodeiOS.Text?.Length ?? 0)<3)
            {
                valid = false;
                lblValidationiOS.Text = "Please supply your postal code";
            }
            
            // City needs at least 2 characters and street at least 4, and both share one message.
            if ((entryCityiOS.Text?.Length ?? 0)<2 || (entryStreetiOS.Text?.Length ?? 0)<4)
            {
                valid = false;
                lblValidationiOS.Text = "Please complete the required details in full";
            }
            if(selfTest.PassportRequired == true)
            {
                if ((entryPassportiOS.Text?.Length ?? 0) < 7)
                {
                    valid = false;
                    lblValidationiOS.Text = "Please supply your passport number";
                }
            }
            // The label text stays set even when the message area is hidden by opacity 0.
            if(valid == true)
            { 
                slValidationiOS.Opacity = 0; 
                return true; 
            }
            else
            {
                slValidationiOS.Opacity = 1; 
                return false; 
            }
        }
       
        public async void PopulateUserDetails()
        {
            SubProfile userDetails = null;
            // The profile is used when its City is not empty. Otherwise, address JSON saved under
            // "StoredAddressDetails" is used, with its passport number blanked. With neither, an
            // empty SubProfile is used.
            if(selfTest.UserProfile.City != "")
            {
                userDetails = selfTest.UserProfile;
            }
            else
            {
                var storedDetails = Preferences.Get("StoredAddressDetails","");
                if(storedDetails != "")
                {
                    userDetails = JsonConvert.DeserializeObject<SubProfile>(storedDetails);
                    userDetails.PassportNumber = "";
                }
                else
                {
                    userDetails = new SubProfile();
                }
            }

            if(selfTest.Data.AppointmentType == "FitToFlyReturn" 
                || selfTest.Data.AppointmentType == "FitToFlyDepart"
                || selfTest.Data.AppointmentType == "Day2LateralFlow")
            {
                // Ethnicity is shown only for the same three appointment types that validation and
                // the continue button check.
                gridEthnicityiOS.IsVisible = true;
            }
            else
            {
                gridEthnicityiOS.IsVisible = false;
            }

            if (selfTest.PassportRequired == false)
            {
                gridPassportiOS.IsVisible = false;
            }
            else
            {
                gridPassportiOS.IsVisible = true;
            }
            // A default country is set first, so a country is selected even when TestProgress
            // matches neither branch below.
            SetCountry("United Kingdom");
            if (userDetails != null)
            {
                // "userdetails" prefills from the chosen SubProfile. "userdetails_2fa_failed"
                // refills from selfTest.Data, restoring what was entered before the failed
                // verification step.
                if (selfTest.TestProgress == "userdetails")
                {
                    entryCityiOS.Text = userDetails.City;
                    entryStreetiOS.Text = userDetails.Street;
                    entryPostalCodeiOS.Text = userDetails.PostalCode;
                    entryMobileNumberiOS.Text = userDetails.Phone;
                    entryPassportiOS.Text = userDetails.PassportNumber;
                    if (string.IsNullOrEmpty(userDetails.Country))
                    {
                        SetCountry("United Kingdom");
                    }
                    else
                    {
                        SetCountry(userDetails.Country);
                    }
                }
                else if (selfTest.TestProgress == "userdetails_2fa_failed")
                {
                    entryCityiOS.Text = selfTest.Data.City;
                    entryStreetiOS.Text = selfTest.Data.Address;
                    entryPostalCodeiOS.Text = selfTest.Data.Postcode;
                    entryMobileNumberiOS.Text = selfTest.Data.Phone;
                    entryPassportiOS.Text = selfTest.Data.PassportNumber;
                    if (string.IsNullOrEmpty(selfTest.Data.Country))
                    {
                        SetCountry("United Kingdom");
                    }
                    else
                    {
                        SetCountry(selfTest.Data.Country);
                    }
                }
            }
            
            // Only an empty string triggers this fallback, not null; the current user's mobile
            // number fills the field.
            if(entryMobileNumberiOS.Text=="")
            {
                var user = UserMethods.GetCurrentUser();
                entryMobileNumberiOS.Text = user.MobileNumber;
            }
        }
    }
}
