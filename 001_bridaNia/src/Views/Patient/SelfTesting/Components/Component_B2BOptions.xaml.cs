/*
 * Presents three order-type choices for a self test. Each tap handler clears the stored barcode
 * preference, animates the tapped button, and sets whether a passport is required and which
 * appointment type applies. It then picks the next progress stage, persists the self test and asks
 * the controller to advance. All three handlers share one in-progress flag, so only one choice
 * runs at a time.
 */
using System;
using bridaNia.Api.Models;
using bridaNia.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bridaNia.Views.Patient.SelfTesting.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Component_B2BOptions : ContentView
    {
        /// <summary>
        /// Supplied by the constructor and advanced once at the end of each handled tap.
        /// </summary>
        private SelfTestController controller;
        /// <summary>
        /// Mutated by each handler and persisted before the controller advances.
        /// </summary>
        private SelfTest selfTest;
        /// <summary>
        /// Shared by all three handlers and set before their first await. It is cleared only after
        /// the controller call, so taps on any option are ignored until the previous one finishes.
        /// </summary>
        private bool optionClickInProgress;
        
        public Component_B2BOptions (SelfTestController _controller, SelfTest _selfTest)
        {
            // Must run first so the XAML-declared buttons exist before the page is initialised.
            InitializeComponent ();  
            controller = _controller;
            selfTest = _selfTest;

            InitPage();
        }

        public async void InitPage()
        {

        }

        private async void ImageButton_Biz_OnClicked(object sender, EventArgs e)
        {
            if (optionClickInProgress)
                return;
            optionClickInProgress = true;
            // Reset on every choice, before the animation and any self-test change.
            Preferences.Set("SupportBarcode", "");
            // Runs before any state change; a second tap during the 50 ms animation is ignored
            // while this handler is still in progress.
            await ((ImageButton) sender).ScaleTo(0.9, 50, Easing.CubicOut);
            selfTest.PassportRequired = false;
            selfTest.Data.AppointmentType = "VenueCheckIn";
            // For example, "b2b_select_order_type" moves to "b2b_place_order", while any other
            // value, including null, moves to "userdetails".
            if (selfTest.TestProgress == "b2b_select_order_type")
            {
                selfTest.TestProgress = "b2b_place_order";
            }
            else
            {
                selfTest.TestProgress = "userdetails";
            }
            // Awaited so the updated self test is stored before the stage advances.
            await SelfTestMethods.StoreSelftestInPreferencesAsync(selfTest);
            controller.ProgressSelfTestStage();
            optionClickInProgress = false;
        }
        
        private async void ImageButton_Travel_OnClicked(object sender, EventArgs e)
        {
            if (optionClickInProgress)
                return;
            optionClickInProgress = true;
            Preferences.Set("SupportBarcode", "");
            await ((ImageButton) sender).ScaleTo(0.9, 50, Easing.CubicOut);
            // Only this option sets the passport as required, pairing it with "FitToFly".
            selfTest.PassportRequired = true;
            selfTest.Data.AppointmentType = "FitToFly";
            if (selfTest.TestProgress == "b2b_select_order_type")
            {
                selfTest.TestProgress = "b2b_place_order";
            }
            else
            {
                selfTest.TestProgress = "userdetails";
            }
            await SelfTestMethods.StoreSelftestInPreferencesAsync(selfTest);
            controller.ProgressSelfTestStage();
            optionClickInProgress = false;
        }
        
        private async void ImageButton_GeneralTesting_OnClicked(object sender, EventArgs e)
        {
            if (optionClickInProgress)
                return;
            optionClickInProgress = true;
            Preferences.Set("SupportBarcode", "");
            await ((ImageButton) sender).ScaleTo(0.9, 50, Easing.CubicOut);
            selfTest.PassportRequired = false;
            // Uses the same stage branching as the other two handlers.
            selfTest.Data.AppointmentType = "GeneralLF";
            if (selfTest.TestProgress == "b2b_select_order_type")
            {
                selfTest.TestProgress = "b2b_place_order";
            }
            else
            {
                selfTest.TestProgress = "userdetails";
            }
            await SelfTestMethods.StoreSelftestInPreferencesAsync(selfTest);
            controller.ProgressSelfTestStage();
            optionClickInProgress = false;
        }
    }
}
