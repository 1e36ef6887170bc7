/*
 * A Xamarin.Forms view for ordering self-test kits. It pre-fills the user's name and email and
 * caps the order quantity using the location. It also shows the shipping fields only when the
 * location is a home-kit distribution centre. The create button runs CheckValidation and then
 * CreateOrderNow, which sends a CreateOrderData through ApiService.CreateOrder and shows a result
 * grid. From there, Try Again just hides the grid. OK saves the self-test's progress and asks the
 * controller to move to the next stage.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using bridaNia.Api.Models;
using System.Threading.Tasks;
using System.Net.Http;
using Acr.UserDialogs;
using bridaNia.Helpers;
using Xamarin.Essentials;
using Newtonsoft.Json;
using bridaNia.Services;

namespace bridaNia.Views.Patient.SelfTesting.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Component_PlaceOrder : ContentView
    {
        /// <summary>
        /// The controller is only used when OK is pressed to advance the stage; selfTest supplies
        /// the location and appointment data and is what gets saved to preferences.
        /// </summary>
        SelfTestController controller;
        SelfTest selfTest;
        bool _AddressDetailsHidden = true;

        public Component_PlaceOrder(SelfTestController _controller, SelfTest _selfTest)
        {
           
            InitializeComponent();
            controller = _controller;
            selfTest = _selfTest;
            // Runs after InitializeComponent so that every named control it touches already
            // exists.
            InitPage();
        }

        public async void InitPage()
        {
            // These four async void calls are not awaited, so they run concurrently. The user
            // details and the country list appear whenever their requests finish, possibly after
            // the view is already showing.
            InitUserDetails();
            InitQuantities();
            InitFieldsRequired();
            InitListOfCountries();

        }

        private async void InitListOfCountries()
        {
            List<string> listOfCountries = await ApiService.GetListOfCountries();           
            foreach(string country in listOfCountries)
            {
                Console.WriteLine(country);
            }          
            // Until the user picks an item, SelectedIndex stays negative, and CheckValidation
            // rejects that for home-kit locations.
            listCountry.ItemsSource = listOfCountries;
        }

        private async void InitFieldsRequired()
        {
            // For other locations every shipping input and label is hidden. CheckValidation and
            // CreateOrderNow skip the same fields under the same condition, so hidden fields are
            // never required or read.
            if (!selfTest.Location.IsHomeKitDistributionCentre)
            {
                entryPhone.IsVisible = false;
                entryAddress1.IsVisible = false;
                entryAddress2.IsVisible = false;
                entryCity.IsVisible = false;
                entryPostalCode.IsVisible = false;
                lblPhone.IsVisible = false;
                lblAddress1.IsVisible = false;
                lblAddress2.IsVisible = false;
                lblCity.IsVisible = false;
                lblPostalCode.IsVisible = false;
                frameCountry.IsVisible = false;
                lblCountry.IsVisible = false;
                listCountry.IsVisible = false;
            }
        }

        private async void InitQuantities()
        {
            // With no configured limit the cap is 999; otherwise the location's value is used, for
            // example a limit of 20 gives Maximum 20.
            if(!selfTest.Location.MaxOrderTestQuantity.HasValue)
            {
                inputQuantity.Maximum = 999;
            }
            else
            {
                inputQuantity.Maximum = Convert.ToInt16(selfTest.Location.MaxOrderTestQuantity);
            }
        }

        async void InitUserDetails()
        {
            try
            {
                // If this lookup throws, the fields stay empty and the user must type them, which
                // validation then enforces.
                User currentUser = await UserMethods.GetCurrentUserAsync();

                entryName.Text = currentUser.Name;
                entrySurname.Text = currentUser.Surname;
                entryEmail.Text = currentUser.Email;
            }
            catch (Exception)
            {
            }
        }

        async void ButtonCreateOrder_OnClicked(object sender, EventArgs e)
        {
            try
            {
                // Cleared first so that a banner from an earlier failed attempt does not stay up
                // once the input is fixed.
                slValidation.IsVisible = false;
                bool validation = await CheckValidation();
                if (validation)
                {                    
                    // Not awaited because CreateOrderNow is async void; it catches and displays
                    // its own errors.
                    CreateOrderNow();
                }               
            }
            catch (Exception)
            {
            }
        }

        async void CreateOrderNow()
        {
            try
            {
                // The loading mask stays up for the whole request, and each outcome path below
                // hides it.
                UserDialogs.Instance.ShowLoading("Submitting your order", MaskType.Black);
                CreateOrderData orderData = new CreateOrderData();

                orderData.FirstName = entryName.Text;
                orderData.LastName = entrySurname.Text;
                orderData.Email = entryEmail.Text; 
                orderData.LocationCode = selfTest.Location.LocationCode;
                orderData.AppointmentType = selfTest.Data.AppointmentType;
                // Value is a double and is rounded by Convert.ToInt16, so 3.0 becomes 3.
                orderData.Quantity = Convert.ToInt16(inputQuantity.Value);

                if (selfTest.Location.IsHomeKitDistributionCentre)
                {
                    orderData.Phone = entryPhone.Text;
                    orderData.ShippingAddressLine1 = entryAddress1.Text;
                    orderData.ShippingAddressLine2 = entryAddress2.Text;
                    orderData.ShippingAddressCity = entryCity.Text;
                    orderData.ShippingAddressPostcode = entryPostalCode.Text;
                    // SelectedItem is non-null here because CheckValidation already required a
                    // selected index for home-kit locations.
                    orderData.ShippingAddressCountry = listCountry.SelectedItem.ToString();
                }

                Console.WriteLine("-------- Selected Country --------:" + orderData.ShippingAddressCountry);
                Logger.DebugMsg("-------- Selected Country --------:" + orderData.ShippingAddressCountry);

                Logger.DebugMsg("Order being placed:" + JsonConvert.SerializeObject(orderData));
                TmQueryResult result = await ApiService.CreateOrder(orderData);
                Logger.DebugMsg("Result:" + JsonConvert.SerializeObject(result));


                // Waits 1.5 seconds after the response arrives before the loading mask is replaced
                // by the result.
                await Task.Delay(1500);
                // A successful result shows NewID as the order reference and offers OK; any other
                // result offers Try Again instead.
                if (result.Success == true)
                {
                    UserDialogs.Instance.HideLoading();
                    LabelHeader.Text = "ORDER SUCCESSFUL";
                    labelResult1.Text = "ORDER REF - " + result.NewID;
                    labelResult2.TextColor = Color.Green;
                    labelResult2.Text = "Your order has been placed. Please check your email for details";

                    LabelHeader.BackgroundColor = Color.FromHex("#143D69");
                    BtnOk.IsVisible = true;
                    BtnTryAgain.IsVisible = false;

                    await Task.Delay(50);
                    gridResult.IsVisible = true;
                }
                else
                {
                    UserDialogs.Instance.HideLoading();
                    LabelHeader.Text = "ORDER FAILED";
                    LabelHeader.BackgroundColor = Color.Maroon;
                    labelResult1.Text = "An error has occurred";
                    labelResult2.TextColor = Color.Maroon;
                    labelResult2.Text = "Please check your details and try again";

                    BtnOk.IsVisible = false;
                    BtnTryAgain.IsVisible = true;

                    gridResult.IsVisible = true;
                }
            }
            catch(Exception exc)
            {
                Logger.Exception(exc, "CreateOrder");
                UserDialogs.Instance.HideLoading();
                LabelHeader.Text = "ORDER FAILED";
                LabelHeader.BackgroundColor = Color.Maroon;
                labelResult1.Text = "An error has occurred";
                labelResult2.TextColor = Color.Maroon;
                labelResult2.Text = "Please check your details and try again";

                BtnOk.IsVisible = false;
                BtnTryAgain.IsVisible = true;

                gridResult.IsVisible = true;
            }
        }

        /// <summary>
        /// Checks the fields in order and stops at the first failure, showing the slValidation
        /// banner. Name and surname need at least one character. For home-kit locations, the city
        /// and first address line also need at least one character. The postcode needs at least 4
        /// characters, the phone number at least 7, and a country must be chosen.
        /// </summary>
        async Task<bool> CheckValidation()
        {
            // An Entry that was never typed into has null Text, which is treated as empty.
            if((entryName.Text ?? "").Length < 1)
            {
                slValidation.IsVisible = true;                
                return false;
            }

            if ((entrySurname.Text ?? "").Length < 1)
            {
                slValidation.IsVisible = true;
                return false;
            }

            if ((entryEmail.Text ?? "").Length < 5 || !entryEmail.Text.Contains("@"))
            {
                slValidation.IsVisible = true;
                return false;
            }
            if (selfTest.Location.IsHomeKitDistributionCentre)
            {
                if ((entryCity.Text ?? "").Length < 1)
                {
                    slValidation.IsVisible = true;
                    return false;
                }

                if ((entryPostalCode.Text ?? "").Length < 4)
                {
                    slValidation.IsVisible = true;
                    return false;
                }

                if ((entryAddress1.Text ?? "").Length < 1)
                {
                    slValidation.IsVisible = true;
                    return false;
                }

                if ((entryPhone.Text ?? "").Length < 7)
                {
                    slValidation.IsVisible = true;
                    return false;
                }

                if(listCountry.SelectedIndex < 0)
                {
                    slValidation.IsVisible = true;
                    return false;
                }
            }

            // Reached only when every applicable check has passed.
            slValidation.IsVisible = false;
            return true;
        }

        void ButtonRetryOrder_OnClicked(object sender, EventArgs e)
        {
            // Hiding the grid returns the user to the form with all entered values intact, ready
            // to edit and resubmit.
            gridResult.IsVisible = false;
        }

        async void ButtonOrderOK_OnClicked(object sender, EventArgs e)
        {
            // The progress marker is set and the save is awaited before the controller advances,
            // so the completed order stage is already stored when the next stage begins.
            selfTest.TestProgress = "b2b_order_process_completed";
            await SelfTestMethods.StoreSelftestInPreferencesAsync(selfTest);
            controller.ProgressSelfTestStage(false);
        }

    }
}
