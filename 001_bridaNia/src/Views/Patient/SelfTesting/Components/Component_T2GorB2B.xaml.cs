/*
 * A yes/no question in the self-test flow: each button sets the passport and order-number
 * requirements, tester type and progress marker on the shared self test, saves it to preferences,
 * then asks the controller to move to the next stage.
 */
using System;
using bridaNia.Api.Models;
using bridaNia.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bridaNia.Views.Patient.SelfTesting.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Component_T2GorB2B : ContentView
    {
        private SelfTestController controller;
        private SelfTest selfTest;

        public Component_T2GorB2B(SelfTestController _controller, SelfTest _selfTest)
        {
            InitializeComponent();
            controller = _controller;
            selfTest = _selfTest;
            InitPage();
        }

        public async void InitPage()
        {
        }

        private async void ImageButtonNo_OnClicked(object sender, EventArgs e)
        {
            selfTest.PassportRequired = false;
            // selfTest.Location must already be set, or this line throws before anything is saved.
            selfTest.Location.RequireOrderNumber = false;
            selfTest.TesterType = "B2B";
            selfTest.TestProgress = "answered_b2b_location_required";
            // Saving is awaited before the stage advances, so the stored copy already holds this
            // answer when the next stage runs.
            await SelfTestMethods.StoreSelftestInPreferencesAsync(selfTest);
            controller.ProgressSelfTestStage(false);
        }

        private async void ImageButtonYes_OnClicked(object sender, EventArgs e)
        {
            // The Yes path mirrors No, with both requirement flags turned on and the B2C progress
            // marker.
            selfTest.PassportRequired = true;
            selfTest.Location.RequireOrderNumber = true;
            selfTest.TesterType = "B2C";
            selfTest.TestProgress = "answered_b2c_test_type_required";
            await SelfTestMethods.StoreSelftestInPreferencesAsync(selfTest);
            controller.ProgressSelfTestStage(false);
        }
    }
}
