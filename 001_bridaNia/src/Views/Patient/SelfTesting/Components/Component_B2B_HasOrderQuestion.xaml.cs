/*
 * Lets the user pick between two self-test paths, venue check-in or fit-to-fly travel, and records
 * the choice on the shared SelfTest. Both handlers follow the same order: clear the stored
 * "SupportBarcode" preference, shrink the tapped button, set the passport flag and appointment
 * type, mark progress as "userdetails", save the test to preferences, then ask the controller to
 * move on.
 */
using bridaNia.Api.Models;
using bridaNia.Helpers;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace bridaNia.Views.Patient.SelfTesting.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Component_B2B_HasOrderQuestion : ContentView
    {
        /// <summary>
        /// Both fields come from the constructor, and both handlers change and pass on the same
        /// objects.
        /// </summary>
        private SelfTestController controller;
        private SelfTest selfTest;

        public Component_B2B_HasOrderQuestion(SelfTestController _controller, SelfTest _selfTest)
        {
            InitializeComponent();
            controller = _controller;
            selfTest = _selfTest;
            InitPage();
        }
        public async void InitPage()
        {
        }
        private async void ImageButton_Biz_OnClicked(object sender, EventArgs e)
        {
            Preferences.Set("SupportBarcode", "");
            await (sender as ImageButton).ScaleTo(0.9, 50, Easing.CubicOut);
            selfTest.PassportRequired = false;
            selfTest.Data.AppointmentType = "VenueCheckIn";
            selfTest.TestProgress = "userdetails";
            // The save is awaited, so the stored copy already holds the choice before the
            // controller advances the stage.
            await SelfTestMethods.StoreSelftestInPreferencesAsync(selfTest);
            controller.ProgressSelfTestStage(false);
        }

        private async void ImageButton_Travel_OnClicked(object sender, EventArgs e)
        {
            Preferences.Set("SupportBarcode", "");
            await (sender as ImageButton).ScaleTo(0.9, 50, Easing.CubicOut);
            // Only the travel path asks for a passport.
            selfTest.PassportRequired = true;
            selfTest.Data.AppointmentType = "FitToFly";
            selfTest.TestProgress = "userdetails";
            await SelfTestMethods.StoreSelftestInPreferencesAsync(selfTest);
            controller.ProgressSelfTestStage(false);
        }
    }
}
