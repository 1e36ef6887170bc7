/*
 * Lets the user pick one of four test types during a self-test and hands the choice back to the
 * controller. Each button handler clears the stored support barcode, plays a press animation,
 * marks a passport as required, records the appointment type, advances the test progress, saves
 * the self-test to preferences and only then calls the controller to move on.
 */
using System;
using bridaNia.Api.Models;
using bridaNia.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bridaNia.Views.Patient.SelfTesting.Components;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class Component_B2COptions : ContentView
{
    private SelfTestController controller;
    private SelfTest selfTest;

    public Component_B2COptions(SelfTestController _controller, SelfTest _selfTest)
    {
        InitializeComponent();
        controller = _controller;
        selfTest = _selfTest;
        // InitPage contains no await, so it finishes synchronously before the constructor returns.
        InitPage();
    }

    public async void InitPage()
    {
        // Only this stage replaces the heading and subtext; any other progress value keeps
        // whatever text the labels already hold.
        if (selfTest.TestProgress == "b2b_select_order_type")
        {
            lblHeading.Text = "TYPE OF TEST TO ORDER";
            lblSubText.Text = "Please choose the type of test you wish to order";
        }
    }

    private async void ImageButton_ReturnUK_OnClicked(object sender, EventArgs e)
    {
        Preferences.Set("SupportBarcode", "");
        // The press animation (scale to 0.9 over 50 ms) is awaited before any state changes, and
        // nothing here scales the button back.
        await ((ImageButton)sender).ScaleTo(0.9, 50, Easing.CubicOut);
        selfTest.PassportRequired = true;
        selfTest.Data.AppointmentType = "FitToFlyReturn";

        // The order-type stage moves to b2b_place_order; any other progress value moves to
        // order_number_required.
        if (selfTest.TestProgress == "b2b_select_order_type")
            selfTest.TestProgress = "b2b_place_order";
        else
            selfTest.TestProgress = "order_number_required";

        // Saving is awaited first, so the stored self-test already carries the new progress and
        // appointment type when the controller advances.
        await SelfTestMethods.StoreSelftestInPreferencesAsync(selfTest);
        controller.ProgressSelfTestStage(false);
    }

    private async void ImageButton_DepartUK_OnClicked(object sender, EventArgs e)
    {
        Preferences.Set("SupportBarcode", "");
        await ((ImageButton)sender).ScaleTo(0.9, 50, Easing.CubicOut);
        selfTest.PassportRequired = true;
        // The four handlers differ only in this appointment type string.
        selfTest.Data.AppointmentType = "FitToFlyDepart";

        if (selfTest.TestProgress == "b2b_select_order_type")
            selfTest.TestProgress = "b2b_place_order";
        else
            selfTest.TestProgress = "order_number_required";

        await SelfTestMethods.StoreSelftestInPreferencesAsync(selfTest);
        controller.ProgressSelfTestStage(false);
    }

    private async void ImageButton_DepartUSA_OnClicked(object sender, EventArgs e)
    {
        Preferences.Set("SupportBarcode", "");
        await ((ImageButton)sender).ScaleTo(0.9, 50, Easing.CubicOut);
        selfTest.PassportRequired = true;
        selfTest.Data.AppointmentType = "FitToFlyDepartToUS";

        if (selfTest.TestProgress == "b2b_select_order_type")
            selfTest.TestProgress = "b2b_place_order";
        else
            selfTest.TestProgress = "order_number_required";

        await SelfTestMethods.StoreSelftestInPreferencesAsync(selfTest);
        controller.ProgressSelfTestStage(false);
    }
    
    private async void ImageButton_Day2_OnClicked(object sender, EventArgs e)
    {
        Preferences.Set("SupportBarcode", "");
        await ((ImageButton)sender).ScaleTo(0.9, 50, Easing.CubicOut);
        selfTest.PassportRequired = true;
        selfTest.Data.AppointmentType = "Day2LateralFlow";

        if (selfTest.TestProgress == "b2b_select_order_type")
            selfTest.TestProgress = "b2b_place_order";
        else
            selfTest.TestProgress = "order_number_required";

        await SelfTestMethods.StoreSelftestInPreferencesAsync(selfTest);
        controller.ProgressSelfTestStage(false);
    }
}
