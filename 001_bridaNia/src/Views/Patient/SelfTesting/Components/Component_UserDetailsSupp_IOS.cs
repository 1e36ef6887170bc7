/*
 * Collects supplementary self-test details on iOS: vaccination status, plus mode of transport,
 * transport number and date of last departure test for "Day2LateralFlow" appointments. The
 * constructor keeps the controller and the SelfTest, then shows or hides the transport grids by
 * appointment type. The continue handler checks the pickers, writes the answers into
 * selfTest.Data, marks progress, awaits storage in preferences and only then asks the controller
 * to move to the next stage.
 */
using System;
using bridaNia.Api.Models;
using bridaNia.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bridaNia.Views.Patient.SelfTesting.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Component_UserDetailsSupp_IOS : ContentView
    {
        SelfTestController controller;
        SelfTest selfTest;

        public Component_UserDetailsSupp_IOS(SelfTestController _controller, SelfTest _selfTest)
        {
            InitializeComponent();

            controller = _controller;
            selfTest = _selfTest;

            // Must follow the field assignments, because ConfigureVisible reads selfTest.Data.
            InitPage();
        }

        public async void InitPage()
        {
            ConfigureVisible();
        }

        private async void ConfigureVisible()
        {
            // Only the exact string "Day2LateralFlow" shows the three transport grids; any other
            // value, null included, hides them.
            if (selfTest.Data.AppointmentType != "Day2LateralFlow")
            {
                gridModeOfTransportiOS.IsVisible = false;
                gridTransportNumberiOS.IsVisible = false;
                gridLastTestDepartureiOS.IsVisible = false;
            }
            else
            {
                gridModeOfTransportiOS.IsVisible = true;
                gridTransportNumberiOS.IsVisible = true;
                gridLastTestDepartureiOS.IsVisible = true;
            }
        }

        /// <summary>
        /// The date picker starts hidden behind this button, and the continue handler saves a
        /// departure date only when the picker is visible, so tapping here is what opts the date
        /// in.
        /// </summary>
        private void BtnShowTestedOnDepartureiOS_OnClicked(object sender, EventArgs e)
        {
            BtnShowTestedOnDepartureiOS.IsVisible = false;
            dateTestedOnDepartureiOS.IsVisible = true;
            dateTestedOnDepartureiOS.Focus();
        }
        
        async void ButtonUserDetailsSupp_iOS_Continue_OnClicked(object sender, EventArgs e)
        {
            try
            {
                // Index 0 is treated as a placeholder and -1 means nothing chosen, so either shows
                // the banner and returns before anything is written.
                if(vaccinationPickeriOS.SelectedIndex <= 0)
                {
                    lblValidationSuppiOS.Text = "Please supply the required information";
                    slValidationSuppiOS.IsVisible = true;
                    slValidationSuppiOS.Opacity = 1;
                    return;
                }

                // Transport is required only for the appointment type whose transport grids are
                // shown.
                if (selfTest.Data.AppointmentType == "Day2LateralFlow")
                {
                    if (transportPickeriOS.SelectedIndex <= 0)
                    {
                        lblValidationSuppiOS.Text = "Please supply the required information";
                        slValidationSuppiOS.IsVisible = true;
                        slValidationSuppiOS.Opacity = 1;
                        return;
                    }

                    if (transportPickeriOS.SelectedIndex <= 0)
                    {
                        lblValidationSuppiOS.Text = "Please supply the required information";
                        slValidationSuppiOS.IsVisible = true;
                        slValidationSuppiOS.Opacity = 1;
                        return;
                    }
                }

                #region add Information to Selftest

                try
                {
                    // If SelectedItem is null, ToString throws and the catch stores null, the same
                    // value saved for "NotVaccinated".
                    selfTest.Data.VaccinationType = vaccinationPickeriOS.SelectedItem.ToString();
                    if (selfTest.Data.VaccinationType == "NotVaccinated")
                    {
                        selfTest.Data.VaccinationType = null;
                    }
                }
                catch (Exception e1)
                {
                    selfTest.Data.VaccinationType = null;
                }

                if (selfTest.Data.AppointmentType == "Day2LateralFlow")
                {
                    // This read sits outside the inner try, so a throw here goes to the outer
                    // catch and nothing is stored or advanced.
                    selfTest.Data.ModeOfTransport = transportPickeriOS.SelectedItem.ToString();
                    try
                    {
                        selfTest.Data.DateOfArrival = null;
                        if (dateTestedOnDepartureiOS.IsVisible)
                        {
                            // Stored as text with a four-digit year and two-digit month and day,
                            // separated by hyphens.
                            selfTest.Data.DateOfTestOnLastDeparture = $"{dateTestedOnDepartureiOS.Date:yyyy-MM-dd}";
                        }
                        else
                        {
                            selfTest.Data.DateOfTestOnLastDeparture = null;
                        }

                        selfTest.Data.TransportNumber = entryTransportNumberiOS.Text;
                    }
                    catch (Exception e2)
                    {

                    }
                }
                else
                {
                    // Clears transport values so the stored test holds none for other appointment
                    // types.
                    selfTest.Data.DateOfTestOnLastDeparture = null;
                    selfTest.Data.DateOfArrival = null;
                    selfTest.Data.ModeOfTransport = null;
                    selfTest.Data.TransportNumber = null;
                }

                #endregion

                #region Store Selftest in Preferences

                // Hides the banner through opacity alone; its IsVisible stays true.
                slValidationSuppiOS.Opacity = 0;
                
                // Set before storing so the saved copy records this step as done.
                selfTest.TestProgress = "supplementary_userdetails_completed";
                await SelfTestMethods.StoreSelftestInPreferencesAsync(selfTest); 
                // Runs only after the awaited store finishes, so the next stage sees the saved
                // state.
                controller.ProgressSelfTestStage(false); 

                #endregion
            }
            catch (Exception exception)
            {
                // Any failure is logged and the user stays on this view.
                Logger.Exception(exception, "ButtonUserDetailsSuppiOSContinue_OnClicked()");
            }
        }
    }
}
