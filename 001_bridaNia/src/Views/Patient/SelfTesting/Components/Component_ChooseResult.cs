/*
 * Lets the user pick one of four self-test outcomes and records the choice on the SelfTest passed
 * in by the caller. Each of the four buttons calls SetImages with its own key. SetImages
 * highlights the chosen image, writes the result and saves the test to preferences. Confirming
 * marks the test for submission, saves it again, then hands control back to the controller to move
 * to the next stage.
 */
using System;
using FFImageLoading.Svg.Forms;
using bridaNia.Api.Models;
using bridaNia.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bridaNia.Views.Patient.SelfTesting.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Component_ChooseResult : ContentView
    {
        private SelfTestController controller;
        private SelfTest selfTest;

        public Component_ChooseResult(SelfTestController _controller, SelfTest _selfTest)
        {
            InitializeComponent();
            controller = _controller;
            selfTest = _selfTest;
        }

        private void ButtonCompletedP1_OnClicked(object sender, EventArgs e)
        {
            SetImages("p1");
        }

        private void ButtonCompletedI_OnClicked(object sender, EventArgs e)
        {
            SetImages("i");
        }

        private void ButtonCompletedN_OnClicked(object sender, EventArgs e)
        {
            SetImages("n");
        }

        private void ButtonCompletedP2_OnClicked(object sender, EventArgs e)
        {
            SetImages("p2");
        }

        /// <summary>
        /// Every image is first reset to the dimmed question icon, so only the latest choice stays
        /// highlighted. The keys p1 and p2 both record "Positive". An unknown key leaves all images
        /// dimmed and the result unchanged, but the test is still stored.
        /// </summary>
        async void SetImages(string activeSelection)
        {
            imgP1.Opacity = 0.5f;
            imgP1.Source = "imgCircleQuestion29.png";

            imgP2.Opacity = 0.5f;
            imgP2.Source = "imgCircleQuestion29.png";

            imgN.Opacity = 0.5f;
            imgN.Source = "imgCircleQuestion29.png";

            imgI.Opacity = 0.5f;
            imgI.Source = "imgCircleQuestion29.png";

            if (activeSelection == "p1")
            {
                // Starting at 0.8 lets ScaleTo grow the image back to full size with a bounce over
                // 200 ms. The result and confirm button are set only once that animation finishes.
                imgP1.Scale = 0.8;
                imgP1.Source = "imgCircleTick29.png";
                imgP1.Opacity = 1;
                await imgP1.ScaleTo(1, 200, Easing.BounceOut);
                selfTest.Data.Result = "Positive";
                BtnConfirmSelection.IsVisible = true;
            }

            if (activeSelection == "p2")
            {
                imgP2.Scale = 0.8;
                imgP2.Source = "imgCircleTick29.png";
                imgP2.Opacity = 1;
                await imgP2.ScaleTo(1, 200, Easing.BounceOut);
                selfTest.Data.Result = "Positive";
                BtnConfirmSelection.IsVisible = true;

            }

            if (activeSelection == "n")
            {
                imgN.Scale = 0.8;
                imgN.Source = "imgCircleTick29.png";
                imgN.Opacity = 1;
                await imgN.ScaleTo(1, 200, Easing.BounceOut);
                selfTest.Data.Result = "Negative";
                BtnConfirmSelection.IsVisible = true;

            }

            if (activeSelection == "i")
            {
                imgI.Scale = 0.8;
                imgI.Source = "imgCircleTick29.png";
                imgI.Opacity = 1;
                await imgI.ScaleTo(1, 200, Easing.BounceOut);
                selfTest.Data.Result = "Invalid";
                BtnConfirmSelection.IsVisible = true;
            }

            // Saving after every tap keeps the latest choice even if the user never confirms.
            await SelfTestMethods.StoreSelftestInPreferencesAsync(selfTest);
        }

        private async void ButtonConfirmChoice_OnClicked(object sender, EventArgs e)
        {
            // The progress marker is set before saving, so the stored copy already reflects the
            // submit stage when the controller advances.
            selfTest.TestProgress = "submit_test";
            await SelfTestMethods.StoreSelftestInPreferencesAsync(selfTest);
            controller.ProgressSelfTestStage(false);
        }
    }
}
