/*
 * Collects a patient's address, phone, country, passport and ethnicity for a self-test on Android,
 * then saves them into the shared SelfTest and hands control back to the controller. During
 * construction the form is filled from one of three sources: the user profile, an address stored
 * in preferences, or the test's own data, depending on TestProgress. The country is picked from a
 * popup list that is built once into a static list shared by every instance. On continue,
 * validation runs first. If the phone or country differs from the profile, the test is marked for
 * two-factor checking; otherwise it is marked as passed, the sub-profile is updated and the next
 * stage starts.
 */
using bridaNia.Api.Models;
using bridaNia.Helpers;
using Acr.UserDialogs;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XamarinCountryPicker.Utils;
using XamarinCountryPicker.Models;
using Newtonsoft.Json;

using Refit;
using bridaNia.Api;

namespace bridaNia.Views.Patient.SelfTesting.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Component_UserDetails_Android : ContentView
    {
        SelfTestController controller;
        SelfTest selfTest;
        /// <summary>
        /// Built on the first popup open and kept for the rest of the process, so later instances
        /// reuse it.
        /// </summary>
        public static List<CountryModel> _countries;

        /// <summary>
        /// Bound to slCountryAndroid, and read by the continue handler to fill Data.Country.
        /// </summary>
        public CountryModel _country;

        private string _prevCountry = "-1";
        private string _prevPhone = "-1";
        private bool _CountryDisabledTemporarily = false;

        public Component_UserDetails_Android(SelfTestController _controller, SelfTest _selfTest)
        {
            InitializeComponent();
            lvCountries.ItemTemplate = new DataTemplate(CreateCountryCell);
            controller = _controller;
            selfTest = _selfTest;
            // PopulateUserDetails contains no await, so the whole form is filled before the
            // constructor returns.
            InitPage();
        }



        public async void InitPage()
        {
            PopulateUserDetails();

        }

        private async void SetCountry(string countryName)
        {
            // Only an empty string falls back to United Kingdom.
            if (countryName == "")
            {
                countryName = "United Kingdom";
            }

            // The old model is detached before the new one is bound in its place.
            slCountryAndroid.BindingContext = null;
            _country = CountryUtils.GetCountryModelByName(countryName);
            slCountryAndroid.BindingContext = _country;
        }

        private void LvCountries_OnItemSelected(object sender,
            SelectedItemChangedEventArgs e)
        {
            // Setting SelectedItem to null below raises this event again, and this check ends that
            // second pass.
            if (lvCountries.SelectedItem == null)
                return;

            var country = (CountryModel)lvCountries.SelectedItem;
            // Clearing the selection lets the same country be picked again later.
            lvCountries.SelectedItem = null;
            SetCountry(country.CountryName);
            CloseCountryPopup();
        }


        private async Task<bool> InitCountriesAsync()
        {
            // The list is built only once; later calls just reassign ItemsSource.
            if (_countries == null)
            {
                _countries = new List<CountryModel>();

                foreach (var region in CountryUtils.GetCountriesByIso3166())
                {
                    // Each ISO 3166 region is mapped to a country model by its English name.
                    CountryModel CountryModel = CountryUtils.GetCountryModelByName(region.EnglishName);
                    _countries.Add(CountryModel);
                }
            }

            lvCountries.ItemsSource = _countries;

            return true;
        }

     

        private void CloseCountryPopup_OnClicked(object sender, EventArgs e)
        {
            CloseCountryPopup();
        }

        private async void OpenCountryPopup()
        {
            // Scale is reset to 0 so the grid grows into view over 250 ms.
            gridCountries.Scale = 0;
            gridCountries.IsVisible = true;
            await gridCountries.ScaleTo(1, 250, Easing.CubicOut);
        }

        private async void CloseCountryPopup()
        {
            await gridCountries.ScaleTo(0, 250, Easing.CubicOut);
            // The grid is hidden only after the shrink animation finishes.
            gridCountries.IsVisible = false;
        }

        private async void ButtonCountryAndroid_OnClicked(object sender, EventArgs e)
        {
            // Makes sure the list is filled before the popup appears.
            await InitCountriesAsync();
            OpenCountryPopup();
        }


    

      

        private async void ButtonUserDetailsAndroidContinue_OnClicked(object sender, EventArgs e)
        {
          

            // Nothing is written into selfTest unless every check passes.
            var passesValidation = await CheckUserDetailsAndroidValidation();
            if (passesValidation)
            {
                selfTest.Data.City = entryCityAndroid.Text;
                selfTest.Data.Address = entryStreetAndroid.Text;
                selfTest.Data.Postcode = entryPostalCodeAndroid.Text;
                selfTest.Data.Phone = entryMobileNumberAndroid.Text;
                selfTest.Data.Country = _country.CountryName;

                selfTest.Data.PassportNumber = entryPassportAndroid.Text;
                if(selfTest.Data.AppointmentType == "FitToFlyReturn" || selfTest.Data.AppointmentType == "FitToFlyDepart" || selfTest.Data.AppointmentType == "Day2LateralFlow") 
                {
                    // Ethnicity is saved only for the three appointment types that show and
                    // validate the picker.
                    selfTest.Data.Ethnicity = ethnicityPickerAndroid.SelectedItem.ToString();
                }
                

                // A changed phone or country, compared with the profile, sends the flow to
                // two-factor verification. The progress is stored as "2fa" before the controller
                // advances.
                if (selfTest.Data.Phone != selfTest.UserProfile.Phone || selfTest.Data.Country != selfTest.UserProfile.Country)
                {
                    selfTest.TestProgress = "2fa";
                    await SelfTestMethods.StoreSelftestInPreferencesAsync(selfTest);
                    controller.ProgressSelfTestStage(false);
                }
                else
                {
                    // dont need 2FA, just continue to flow
                    UserDialogs.Instance.ShowLoading("Initializing Testing Process");
                    selfTest.TestProgress = "2fa_ok";
                    // Progress is stored once as "2fa_ok". It is stored again with the SelfTest
                    // returned by UpdateSubProfileIfChanged.
                    await SelfTestMethods.StoreSelftestInPreferencesAsync(selfTest);

                    selfTest = await controller.UpdateSubProfileIfChanged(selfTest);
                    await SelfTestMethods.StoreSelftestInPreferencesAsync(selfTest);

                    UserDialogs.Instance.ShowLoading("Starting Test");
                    // The one-second pause keeps the "Starting Test" message on screen before it
                    // is hidden.
                    await Task.Delay(1000);
                    UserDialogs.Instance.HideLoading();
                    controller.ProgressSelfTestStage(false);
                }

            }
        }

        async Task<bool> CheckUserDetailsAndroidValidation()
        {
            // Every check runs, and each failure overwrites the label, so the last failing check's
            // message is the one shown. For example, a 5-character phone and a 3-character street
            // show "Please complete the required details in full".
            bool passesValidation = true;

            if (selfTest.Data.AppointmentType == "FitToFlyReturn" || selfTest.Data.AppointmentType == "FitToFlyDepart" || selfTest.Data.AppointmentType == "Day2LateralFlow")
            {
                // Index 0 counts as no choice, so the picker's first entry is never accepted.
                if (ethnicityPickerAndroid.SelectedIndex <= 0)
                {
                    passesValidation = false;
                    lblValidationAndroid.Text = "Please select your ethnicity";
                }
            }

            // Minimum lengths are 9 for the phone, 3 for the postcode, 2 for the city and 4 for
            // the street. Null text counts as empty.
            if ((entryMobileNumberAndroid.Text ?? "").Length < 9)
            {
                passesValidation = false;
                lblValidationAndroid.Text = "Please supply your mobile number";
            }
            if ((entryPostalCodeAndroid.Text ?? "").Length < 3)
            {
                passesValidation = false;
                lblValidationAndroid.Text = "Please supply your postal code";
            }
            if ((entryCityAndroid.Text ?? "").Length < 2 || (entryStreetAndroid.Text ?? "").Length < 4)
            {
                passesValidation = false;
                lblValidationAndroid.Text = "Please complete the required details in full";
            }

            if (selfTest.PassportRequired)
            {
                // The passport must have at least 7 characters, so a 6-character value fails.
                if ((entryPassportAndroid.Text ?? "").Length <= 6)
                {
                    passesValidation = false;
                    lblValidationAndroid.Text = "Please supply your passport number";
                }
            }

            if (passesValidation == true)
            {
                // Opacity shows or hides the validation panel without changing the layout.
                slValidationAndroid.Opacity = 0;
                return true;
            }
            else
            {
                slValidationAndroid.Opacity = 1;
                return false;
            }
         
        }



        public async void PopulateUserDetails()
        {
            SubProfile sub = null;

            // The profile is used when its City is non-empty. Otherwise the stored JSON is used
            // with its passport blanked, and failing that an empty SubProfile.
            if (selfTest.UserProfile.City != "")
            {
                sub = selfTest.UserProfile;
            }
            else
            {
                var storedAddress = Preferences.Get("StoredAddressDetails", "");

                if (storedAddress != "")
                {
                    sub = JsonConvert.DeserializeObject<SubProfile>(storedAddress);
                    sub.PassportNumber = "";
                }
                else
                {
                    sub = new SubProfile();
                }

            }

            // The ethnicity grid is shown for the same three appointment types that validation
            // checks.
            if (selfTest.Data.AppointmentType == "FitToFlyReturn" || selfTest.Data.AppointmentType == "FitToFlyDepart" || selfTest.Data.AppointmentType == "Day2LateralFlow")
            {
                gridEthnicityAndroid.IsVisible = true;
            }
            else
            {
                gridEthnicityAndroid.IsVisible = false;
            }

            if (selfTest.PassportRequired == false)
            {
                gridPassportAndroid.IsVisible = false;
            }
            else
            {
                gridPassportAndroid.IsVisible = true;
            }

            // United Kingdom is the default, and the branches below may replace it.
            SetCountry("United Kingdom");

            if (sub != null)
            {

                // Only the "userdetails" and "userdetails_2fa_failed" progress values fill the
                // entries. Any other value leaves them as they are.
                if (selfTest.TestProgress == "userdetails")
                {

                    entryCityAndroid.Text = sub.City;
                    entryStreetAndroid.Text = sub.Street;
                    entryPostalCodeAndroid.Text = sub.PostalCode;
                    entryMobileNumberAndroid.Text = sub.Phone;
                    entryPassportAndroid.Text = sub.PassportNumber;

                    if (string.IsNullOrEmpty(sub.Country))
                    {
                        SetCountry("United Kingdom");
                    }
                    else
                    {
                        SetCountry(sub.Country);
                    }

                }
                else if (selfTest.TestProgress == "userdetails_2fa_failed")
                {
                   
                    // After a failed two-factor check, the values entered earlier are restored
                    // instead of the profile's.
                    entryCityAndroid.Text = selfTest.Data.City;
                    entryStreetAndroid.Text = selfTest.Data.Address;
                    entryPostalCodeAndroid.Text = selfTest.Data.Postcode;
                    entryMobileNumberAndroid.Text = selfTest.Data.Phone;
                    entryPassportAndroid.Text = selfTest.Data.PassportNumber;

                    if (string.IsNullOrEmpty(selfTest.Data.Country) == false)
                    {
                        SetCountry(selfTest.Data.Country);
                    }
                    else
                    {
                        SetCountry("United Kingdom");
                    }

                }
            }

            // The current user's number is used only when the entry is exactly empty. A null entry
            // is left alone.
            if (entryMobileNumberAndroid.Text == "")
            {
                var user = UserMethods.GetCurrentUser();
                entryMobileNumberAndroid.Text = user.MobileNumber;
            }

        }



    }
}
