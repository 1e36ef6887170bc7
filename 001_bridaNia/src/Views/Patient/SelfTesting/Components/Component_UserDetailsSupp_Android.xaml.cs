/*
 * Collects supplementary self-test details on Android: a vaccination type and, for the
 * Day2LateralFlow appointment type only, the transport mode, transport number and date of the test
 * on last departure. The constructor keeps the shared controller and SelfTest, then shows or hides
 * the transport grids by appointment type. The continue handler checks the pickers, writes the
 * answers into selfTest.Data, marks progress, saves the self test to preferences and only then
 * asks the controller to advance. The departure date is saved only after its reveal button has
 * shown the date picker.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using bridaNia.Converters;
using bridaNia.Helpers;
using Syncfusion.SfBusyIndicator.XForms;
using Acr.UserDialogs;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using bridaNia.Api.Models;
using Xamarin.Essentials;
namespace bridaNia.Views.Patient.SelfTesting.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Component_UserDetailsSupp_Android : ContentView
    {
        /// <summary>
        /// Moves the self-test flow to its next stage once these details are saved.
        /// </summary>
        private SelfTestController controller;
        /// <summary>
        /// Shared self test whose Data this view fills in; the same object is written to
        /// preferences.
        /// </summary>
        SelfTest selfTest;

        public Component_UserDetailsSupp_Android(SelfTestController _controller, SelfTest _selfTest)
        {
            InitializeComponent();
            controller = _controller;
            selfTest = _selfTest;
            // Runs after InitializeComponent because ConfigureVisible sets named XAML elements.
            InitPage();
        }

        public async void InitPage()
        {
            ConfigureVisible();
        }

        async void ConfigureVisible()
        {
            // Any appointment type other than Day2LateralFlow hides the three transport grids, and
            // the continue handler then clears those fields.
            if (selfTest.Data.AppointmentType != "Day2LateralFlow")
            {
                gridModeOfTransportAndroid.IsVisible = false;
                gridTransportNumberAndroid.IsVisible = false;
                gridLastTestDepartureAndroid.IsVisible = false;
            }
            else
            {
                gridModeOfTransportAndroid.IsVisible = true;
                gridTransportNumberAndroid.IsVisible = true;
                gridLastTestDepartureAndroid.IsVisible = true;
            }



            // Starts at index 0, which the continue handler treats as no choice, so the user must
            // pick a later entry to pass.
            vaccinationPickerAndroid.SelectedIndex = 0;
        }

        async void ButtonUserDetailsSupp_Android_Continue_OnClicked(object sender, EventArgs e)
        {
            try
            {
                // Index 0, or -1 when nothing is selected, counts as missing; the message is shown
                // and the stage does not advance.
                if (vaccinationPickerAndroid.SelectedIndex <= 0)
                {
                    lblValidationSuppAndroid.Text = "Please supply the required information";
                    slValidationSuppAndroid.IsVisible = true;
                    slValidationSuppAndroid.Opacity = 1;
                    return;
                }

                if (selfTest.Data.AppointmentType == "Day2LateralFlow")
                {
                    if (transportPickerAndroid.SelectedIndex <= 0)
                    {
                        lblValidationSuppAndroid.Text = "Please supply the required information";
                        slValidationSuppAndroid.IsVisible = true;
                        slValidationSuppAndroid.Opacity = 1;
                        return;
                    }
                    if (transportPickerAndroid.SelectedIndex <= 0)
                    {
                        lblValidationSuppAndroid.Text = "Please supply the required information";
                        slValidationSuppAndroid.IsVisible = true;
                        slValidationSuppAndroid.Opacity = 1;
                        return;
                    }
                }

                try
                {
                    // The picked item's text is stored, except that "NotVaccinated" becomes null;
                    // a failure while reading it also leaves null.
                    selfTest.Data.VaccinationType = vaccinationPickerAndroid.SelectedItem.ToString();
                    if (selfTest.Data.VaccinationType == @"NotVaccinated")
                    {
                        selfTest.Data.VaccinationType = null;
                    }
                }
                catch (Exception err)
                {
                    selfTest.Data.VaccinationType = null;
                }

                if (selfTest.Data.AppointmentType == "Day2LateralFlow")
                {
                    selfTest.Data.ModeOfTransport = transportPickerAndroid.SelectedItem.ToString();

                    try
                    {
                        // The arrival date is cleared on this path in every case.
                        selfTest.Data.DateOfArrival = null;

                        // The date picker is visible only after the reveal button was pressed, so
                        // an unrevealed date is saved as null and a revealed one as yyyy-MM-dd
                        // text.
                        if (dateTestedOnDepartureAndroid.IsVisible)
                        {
                            selfTest.Data.DateOfTestOnLastDeparture = string.Format("{0:yyyy-MM-dd}", dateTestedOnDepartureAndroid.Date);
                        }
                        else
                        {
                            selfTest.Data.DateOfTestOnLastDeparture = null;
                        }

                        
                        // Saved as typed, with no check, so it may be empty.
                        selfTest.Data.TransportNumber = entryTransportNumberAndroid.Text;
                    }
                    catch (Exception err)
                    {
                        
                    }
                }
                else
                {
                    
                    // Clears transport answers that may remain in Data, so only Day2LateralFlow
                    // tests carry them.
                    selfTest.Data.DateOfTestOnLastDeparture = null;
                    selfTest.Data.DateOfArrival = null;
                    selfTest.Data.ModeOfTransport = null;
                    selfTest.Data.TransportNumber = null;
                }
                
  
                slValidationSuppAndroid.Opacity = 0;
                // Progress is set before saving so that the stored copy records this stage as
                // complete before the controller moves on.
                selfTest.TestProgress = "supplementary_userdetails_completed";
                await SelfTestMethods.StoreSelftestInPreferencesAsync(selfTest);
                controller.ProgressSelfTestStage(false);
            }
            catch (Exception ex)
            {
                Logger.Exception(ex, "ButtonUserDetailsSuppiOSContinue_OnClicked()");
            }
        }


        private void BtnShowTestedOnDepartureAndroid_OnClicked(object sender, EventArgs e)
        {
            // Swaps the reveal button for the date picker and focuses the picker so the user can
            // choose a date at once.
            BtnShowTestedOnDepartureAndroid.IsVisible = false;
            dateTestedOnDepartureAndroid.IsVisible = true;
            dateTestedOnDepartureAndroid.Focus();
        }

    }
}
