/*
 * Shows a list of countries in a popup, sends the picked one through MessagingCenter under
 * "CountrySelected", then closes. The list is built into a static field shared by every instance,
 * and closing or picking sets it to null so the next popup rebuilds it.
 */
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XamarinCountryPicker.Models;
using XamarinCountryPicker.Utils;


namespace bridaNia.Views.Patient.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CountryListPopup : PopupPage
    {
        
        public static List<CountryModel> _countries;
        public CountryListPopup()
        {
            InitializeComponent();
            InitPage();




        }

        private async void InitPage()
        {
            if (_countries==null)
            {
                _countries = new List<CountryModel>();
                var regions = CountryUtils.GetCountriesByIso3166();
                foreach (var region in regions)
                {
                    // Each ISO 3166 region is turned into a CountryModel by looking it up again by
                    // its English name.
                    var countryModel = CountryUtils.GetCountryModelByName(region.EnglishName);
                    _countries.Add(countryModel);
                }
            }
           
            lvCountries.ItemsSource = _countries;
        }
       

        private async void Close_OnClicked(object sender, EventArgs e)
        {
            await base.Navigation.PopPopupAsync();
            _countries = null;
        }


        private void LvCountries_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Setting SelectedItem to null at the end raises this handler again with no selection,
            // and this return stops a second send.
            if (lvCountries.SelectedItem == null)
                return;
            var contry = (CountryModel)lvCountries.SelectedItem;
            MessagingCenter.Send<CountryListPopup,CountryModel>(this, "CountrySelected",contry);
            lvCountries.SelectedItem = null;
            _countries = null;
            base.Navigation.PopPopupAsync();

        }


    }
}
