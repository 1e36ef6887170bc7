/*
 * Runs a multi-screen self-test flow inside one page by reading the stored SelfTest from
 * preferences and using its TestProgress string to choose which component view fills
 * ComponentGrid. ProgressSelfTestStage does the routing: it creates a fresh "init" test when none
 * is stored, slides the old view out, swaps in the component for the current stage and updates two
 * Syncfusion progress bars, the stage bar and the step bar, before sliding the grid back in. Each
 * component is given this page and the fetched SelfTest. Because every call re-reads preferences,
 * the stored progress value rather than any field decides the screen shown.
 * UpdateSubProfileIfChanged pushes edited personal details to the API and refreshes the dashboard
 * passed to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using bridaNia.Api.Models;
using bridaNia.Services;
using Syncfusion.XForms.ProgressBar;
using Telerik.XamarinForms.Primitives;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bridaNia.Views.Patient.SelfTesting
{
     [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelfTestController : ContentPage
    {
       
        /// <summary>
        /// Dashboard page given to the constructor; read only in UpdateSubProfileIfChanged, which
        /// asks it to reload the user and profile image after the profile is sent to the backend.
        /// </summary>
        DashboardPageV3 _dash;
        string _busyIndicatorText = "Preparing";

           public SelfTestController(DashboardPageV3 dash)
        {
            //init page components
            InitializeComponent();
            // InitializeComponent has to run before the two style methods, because they set
            // properties on stageProgress and stepProgressBar, which are created from the XAML.
            _dash = dash;
            Console.WriteLine("SelfTestController appearing");
            SetProgressBarStyle();
            SetStepBarStyle();
            // Not awaited, so the constructor returns first and the first stage is drawn at least
            // 100 ms later.
            InitPageAsync();
        }

        
        /// <summary>
        /// Runs on each appearance, including a return from a page pushed on top of this one; it
        /// only checks the stored test and never re-renders the stage.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            var selfTestRetr = await Helpers.SelfTestMethods.FetchSelftestFromPreferencesAsync();
            // A stored progress of "t2g" closes the page; when nothing is stored, selfTestRetr is
            // null and the page stays.
            if (selfTestRetr != null && selfTestRetr.TestProgress == "t2g")
            {
                await Navigation.PopAsync();
            }
            
        }

        /// <summary>
        /// Waits 100 ms, then starts the first routing pass with the first-open flag set;
        /// ProgressSelfTestStage is async void, so true comes back once that pass has started, not
        /// after it has finished.
        /// </summary>
        async Task<bool> InitPageAsync()
        {
            await Task.Delay(100);
            
            ProgressSelfTestStage(true);
            return true;
        }

        /// <summary>
        /// Overwrites the stored test with a new one in the "init" state, built the same way as in
        /// ProgressSelfTestStage, but leaves the current view as it is.
        /// </summary>
        async void InitCleanTest_ForTestingOnly()
        {
            var newTest = new SelfTest
            {
                Data = new TestImportData(),
                DtUtc = DateTime.UtcNow,
                TestProgress = "init",
            };
            await Helpers.SelfTestMethods.StoreSelftestInPreferencesAsync(newTest);

        }



        /// <summary>
        /// The first-open flag only adds the "Initializing Test" or "Resuming Test" title shown for
        /// one second; the routing is the same either way.
        /// </summary>
        public async void ProgressSelfTestStage(bool OnPageFirstOpen = false)
        {
            string Progress;

            var selfTestRetr = await Helpers.SelfTestMethods.FetchSelftestFromPreferencesAsync();
            // Nothing stored yet: a new "init" test is saved and then fetched again, so the rest
            // of the method works on the object read back from preferences, followed by a one
            // second pause.
            if (selfTestRetr == null)
            {
                //init test files
                var newTest = new SelfTest
                {
                    Data = new TestImportData(),
                    DtUtc = DateTime.UtcNow,
                    TestProgress = "init",
                };
                await Helpers.SelfTestMethods.StoreSelftestInPreferencesAsync(newTest);
                selfTestRetr = await Helpers.SelfTestMethods.FetchSelftestFromPreferencesAsync();
                await Task.Delay(1000);

            }

            if (OnPageFirstOpen == true)
            {
                // Any stored progress other than "init" counts as resuming, e.g. a test saved at
                // "2fa" shows "Resuming Test".
                if (selfTestRetr.TestProgress == "init")
                {
                    this.Title = "Initializing Test";
                }
                else
                {
                    this.Title = "Resuming Test";
                }
                await Task.Delay(1000);
                this.Title = "";
            }
            
            Progress = selfTestRetr.TestProgress;
            Console.WriteLine("SelfTest init done - stage:" + Progress);

            // The two awaits run in sequence: 100 ms shrinking to 0.9, then 150 ms moving 500
            // units to the left, so the old view has left before it is cleared.
            await ComponentGrid.ScaleTo(0.9, 100, Easing.CubicIn);
            await ComponentGrid.TranslateTo(-500, 0, 150, Easing.CubicIn);

            // A progress value with no matching case, "t2g" among them, keeps the old child and
            // both bars as they were, but the grid is still slid back in below.
            switch (Progress)
            {
                // Stage bar 1 with the step bar hidden is shared by every setup screen up to the
                // user details.
                case "init":
                    //reset title
                    ComponentGrid.Children.Clear();
                    stepProgressGrid.IsVisible = false;
                    ComponentGrid.Children.Add(new SelfTesting.Components.Component_SelectTester(this, selfTestRetr));
                    this.Title = "";
					
					SetStageBar(1);
                    break;

                case "b2b_place_order":
                    ComponentGrid.Children.Clear();
                    stepProgressGrid.IsVisible = false;
                    ComponentGrid.Children.Add(new SelfTesting.Components.Component_PlaceOrder(this, selfTestRetr));
                    this.Title = "Place Order";

                    SetStageBar(1);
                    break;

                // Removes the "CurrentSelfTest" preference entry and starts leaving the page
                // without awaiting it; no child is added, so the slide-in at the end runs on an
                // empty grid.
                case "b2b_order_process_completed":
                    ComponentGrid.Children.Clear();
                    stepProgressGrid.IsVisible = false;
                    Preferences.Remove("CurrentSelfTest");
                    Navigation.PopAsync();
                    break;

                // Three progress values lead to the same order number screen.
                case "user_selected":
                case "order_number_required":
                case "b2b_order_number_required":
                    ComponentGrid.Children.Clear();
                    stepProgressGrid.IsVisible = false;
                    ComponentGrid.Children.Add(new SelfTesting.Components.Component_RequestOrderNumber(this, selfTestRetr));
                    this.Title = "";

                    SetStageBar(1);
                    break;

                // Both location values show the same B2B location component.
                case "answered_b2b_location_required":
                case "location_required":
                    ComponentGrid.Children.Clear();
                    stepProgressGrid.IsVisible = false;
                    ComponentGrid.Children.Add(new SelfTesting.Components.Component_RequestB2BLocation(this, selfTestRetr));
                    this.Title = "";

                    SetStageBar(1);
                    break;

                case "b2b_options":
                    ComponentGrid.Children.Clear();
                    stepProgressGrid.IsVisible = false;
                    ComponentGrid.Children.Add(new SelfTesting.Components.Component_B2BOptions(this, selfTestRetr));
                    this.Title = "";
					
					SetStageBar(1);
					break;
					
				// Shows the same component as "b2b_options" and sets the same stage.
				case "b2b_select_order_type":
                    ComponentGrid.Children.Clear();
                    stepProgressGrid.IsVisible = false;
                    ComponentGrid.Children.Add(new SelfTesting.Components.Component_B2BOptions(this, selfTestRetr));
                    this.Title = "";
					
					SetStageBar(1);
					break;
					
				// The answered-test-type value and "b2c_options" share the B2C options screen.
				case "answered_b2c_test_type_required":
                case "b2c_options":
                    ComponentGrid.Children.Clear();
                    stepProgressGrid.IsVisible = false;
                    ComponentGrid.Children.Add(new Components.Component_B2COptions(this, selfTestRetr));
                    this.Title = "";
					
					SetStageBar(1);
					break;


                // A failed 2FA attempt leads back to the details form; the platform picks the iOS
                // or Android version, and stage 2 marks stage 1 as completed.
                case "userdetails":
                case "userdetails_2fa_failed":
                    ComponentGrid.Children.Clear();
                    stepProgressGrid.IsVisible = false;
                    if (DeviceInfo.Platform == DevicePlatform.iOS)
                    {
                        ComponentGrid.Children.Add(new SelfTesting.Components.Component_UserDetails_IOS(this, selfTestRetr));
                    } else
                    {
                        ComponentGrid.Children.Add(new SelfTesting.Components.Component_UserDetails_Android(this,selfTestRetr));
                    }
                    this.Title = "";

					SetStageBar(2);
                    break;

                case "2fa":
                    ComponentGrid.Children.Clear();
                    stepProgressGrid.IsVisible = false;
                    ComponentGrid.Children.Add(new SelfTesting.Components.Component_2FA(this, selfTestRetr));
                    this.Title = "";

                    SetStageBar(2);
                    break;

                // The step bar first becomes visible here: step 1 in progress inside stage 3 while
                // the barcode is scanned.
                case "2fa_ok":
                    ComponentGrid.Children.Clear();
                    SetStepBar(1);
                    stepProgressGrid.IsVisible = true;
                    ComponentGrid.Children.Add(new SelfTesting.Components.Component_ScanBarcode(this, selfTestRetr));
                    this.Title = "";
                    SetStageBar(3);
                    break;

                // This case does not touch stepProgressGrid, so it stays as visible as the
                // previous screen left it.
                case "2fa_ok_goto_supp":

                    ComponentGrid.Children.Clear();

                    if (DeviceInfo.Platform == DevicePlatform.iOS)
                    {
                        ComponentGrid.Children.Add(new SelfTesting.Components.Component_UserDetailsSupp_IOS(this, selfTestRetr));
                    }
                    else
                    {
                        ComponentGrid.Children.Add(new SelfTesting.Components.Component_UserDetailsSupp_Android(this, selfTestRetr));
                    }
                    this.Title = "";

					SetStageBar(2);
                    break;
					
				// After the supplementary details the flow joins the 2FA-passed path with the same
				// scan screen and the same bar states.
				case "supplementary_userdetails_completed":
					ComponentGrid.Children.Clear();
                    stepProgressGrid.IsVisible = true;
					 SetStepBar(1);
					
					ComponentGrid.Children.Add(new SelfTesting.Components.Component_ScanBarcode(this, selfTestRetr));
                    this.Title = "";
					SetStageBar(3);
					break;

				// Barcode accepted: step 1 completed, step 2 in progress while the control photo
				// is taken.
				case "barcode_valid":
					ComponentGrid.Children.Clear();
                    stepProgressGrid.IsVisible = true;
					SetStepBar(2);
					ComponentGrid.Children.Add(new SelfTesting.Components.Component_TakeControlPhoto(this, selfTestRetr));
                    this.Title = "";
					SetStageBar(3);
					break;
                    
                // Step 3 runs while the timer component counts down.
                case "timer_running":
                    ComponentGrid.Children.Clear();
                    stepProgressGrid.IsVisible = true;
                    ComponentGrid.Children.Add(new SelfTesting.Components.Component_TimerDelay(this, selfTestRetr));
                    this.Title = "";
					SetStageBar(3);
					SetStepBar(3);
					break;
                    
				// Step 4 while the test photo is taken after the timer ends.
				case "timer_completed":
					ComponentGrid.Children.Clear();
                    stepProgressGrid.IsVisible = true;

					ComponentGrid.Children.Add(new SelfTesting.Components.Component_TakeTestPhoto(this, selfTestRetr));
                    this.Title = "";
					SetStageBar(3);
					SetStepBar(4);
					break;
                    
                // Step 5 while the user picks the result from the captured image.
                case "test_image_captured":
                    Console.WriteLine("Switching to test_image_capture: Choose Result");
                    ComponentGrid.Children.Clear();
                    stepProgressGrid.IsVisible = true;

					ComponentGrid.Children.Add(new SelfTesting.Components.Component_ChooseResult(this, selfTestRetr));
                    this.Title = "";
					SetStageBar(3);
					SetStepBar(5);
					break;

                // The step bar is hidden, but step 5 is still set, so it shows completed steps if
                // a later screen makes it visible again.
                case "submit_test":
                    ComponentGrid.Children.Clear();
                    stepProgressGrid.IsVisible = false;
                    ComponentGrid.Children.Add(new SelfTesting.Components.Component_ConfirmationV2(this, selfTestRetr));
                    
                    this.Title = "";
					SetStageBar(4);
					SetStepBar(5);
                    break;

            }

            // After 100 ms the grid is placed 500 units to the right at full scale and slides to 0
            // over 300 ms, so the new view comes in from the side opposite to where the old one
            // left.
            await Task.Delay(100);
            ComponentGrid.TranslationX = 500;
            ComponentGrid.Scale = 1;
            await ComponentGrid.TranslateTo(0, 0, 300, Easing.CubicOut);

        }

        /// <summary>
        /// Updates User and Subprofile with latest data, if data has changed. These changes could be submitted as part of pre-processing of toggling 2fa and/or (in addition to) data being changed in user sub profiles
        /// </summary>
        public async Task<SelfTest> UpdateSubProfileIfChanged(SelfTest selfTest) {
            // Only a test at "2fa_ok" is checked; at any other progress the same object comes back
            // unchanged and no API call is made.
            if (selfTest.TestProgress == "2fa_ok")
            {
                // A difference in any one of the seven fields copies all seven from Data into
                // UserProfile; e.g. only Phone changed still rewrites Street and City with the
                // values they already have.
                if (selfTest.UserProfile.Street != selfTest.Data.Address
                    || selfTest.UserProfile.City != selfTest.Data.City
                    || selfTest.UserProfile.PostalCode != selfTest.Data.Postcode
                    || selfTest.UserProfile.Phone != selfTest.Data.Phone
                    || selfTest.UserProfile.Country != selfTest.Data.Country
                    || selfTest.UserProfile.PassportNumber != selfTest.Data.PassportNumber
                    || selfTest.UserProfile.Ethnicity != selfTest.Data.Ethnicity)
                {
                    selfTest.UserProfile.Street = selfTest.Data.Address;
                    selfTest.UserProfile.City = selfTest.Data.City;
                    selfTest.UserProfile.Country = selfTest.Data.Country;
                    selfTest.UserProfile.PostalCode = selfTest.Data.Postcode;
                    selfTest.UserProfile.Phone = selfTest.Data.Phone;
                    selfTest.UserProfile.PassportNumber = selfTest.Data.PassportNumber;
                    selfTest.UserProfile.Ethnicity = selfTest.Data.Ethnicity;
                    // Order matters: the backend is updated first, then the dashboard reloads from
                    // it, then the test is stored with the new profile. If the API call throws,
                    // the later steps are skipped and the exception reaches the caller.
                    await ApiService.UpdateUserProfile(selfTest.UserProfile);
                    await _dash.UpdateUserAndProfileImageFromBackend();
                    await Helpers.SelfTestMethods.StoreSelftestInPreferencesAsync(selfTest);
                }
            }
            // The instance passed in is returned, changed in place when the fields differed.
            return selfTest;
        }






        //set step bar status
        async void SetStepBar(int step)
        {
            // Earlier steps are marked Completed and the given one InProgress; later steps keep
            // their status except in case 1, which resets step2. E.g. 3 gives step1 and step2
            // Completed, step3 InProgress, and step4 and step5 stay as before; values outside 1 to
            // 5 change nothing.
            switch (step)
            {
                case 1:
                    step1.Status = Syncfusion.XForms.ProgressBar.StepStatus.InProgress;
                    step2.Status = Syncfusion.XForms.ProgressBar.StepStatus.NotStarted;
                    break;

                case 2:
					step1.Status = Syncfusion.XForms.ProgressBar.StepStatus.Completed;
					step2.Status = Syncfusion.XForms.ProgressBar.StepStatus.InProgress;
					break;

                case 3:
					step1.Status = Syncfusion.XForms.ProgressBar.StepStatus.Completed;
					step2.Status = Syncfusion.XForms.ProgressBar.StepStatus.Completed;
					step3.Status = Syncfusion.XForms.ProgressBar.StepStatus.InProgress;
					break;

                case 4:
					step1.Status = Syncfusion.XForms.ProgressBar.StepStatus.Completed;
					step2.Status = Syncfusion.XForms.ProgressBar.StepStatus.Completed;
					step3.Status = Syncfusion.XForms.ProgressBar.StepStatus.Completed;
					step4.Status = Syncfusion.XForms.ProgressBar.StepStatus.InProgress;
					break;

                case 5:
					step1.Status = Syncfusion.XForms.ProgressBar.StepStatus.Completed;
					step2.Status = Syncfusion.XForms.ProgressBar.StepStatus.Completed;
					step3.Status = Syncfusion.XForms.ProgressBar.StepStatus.Completed;
					step4.Status = Syncfusion.XForms.ProgressBar.StepStatus.Completed;
                    step5.Status = Syncfusion.XForms.ProgressBar.StepStatus.InProgress;
                    break;

            }


        }

        //set stage bar status
        async void SetStageBar(int stage)
        {
            // Works like SetStepBar over four stages: 4 marks stages 1 to 3 Completed and stage4
            // InProgress, and a number outside 1 to 4 changes nothing.
            switch (stage)
            {
                case 1:
                    stage1.Status = Syncfusion.XForms.ProgressBar.StepStatus.InProgress;
                    stage2.Status = Syncfusion.XForms.ProgressBar.StepStatus.NotStarted;
                    break;

                case 2:
                    stage1.Status = Syncfusion.XForms.ProgressBar.StepStatus.Completed;
                    stage2.Status = Syncfusion.XForms.ProgressBar.StepStatus.InProgress;
                    break;

                case 3:
                    stage1.Status = Syncfusion.XForms.ProgressBar.StepStatus.Completed;
                    stage2.Status = Syncfusion.XForms.ProgressBar.StepStatus.Completed;
                    stage3.Status = Syncfusion.XForms.ProgressBar.StepStatus.InProgress;
                    break;

                case 4:
                    stage1.Status = Syncfusion.XForms.ProgressBar.StepStatus.Completed;
                    stage2.Status = Syncfusion.XForms.ProgressBar.StepStatus.Completed;
                    stage3.Status = Syncfusion.XForms.ProgressBar.StepStatus.Completed;
                    stage4.Status = Syncfusion.XForms.ProgressBar.StepStatus.InProgress;
                    break;

            }


        }


        /// <summary>
        /// Styles stageProgress with circle markers and green tracks and lines for completed steps,
        /// with a white dot inside completed markers. Nothing is awaited, so it runs at once when
        /// the constructor calls it and then returns true.
        /// </summary>
        async Task<bool> SetProgressBarStyle()
        {
            stageProgress.InProgressStepStyle.MarkerFillColor = Color.FromHex("#1D85AC");

            //Customize completed step
            stageProgress.CompletedStepStyle.MarkerContentType = Syncfusion.XForms.ProgressBar.StepContentType.Dot;
            stageProgress.CompletedStepStyle.MarkerContentFillColor = Color.White;
            stageProgress.CompletedStepStyle.MarkerFillColor = Color.Green;

            stageProgress.CompletedStepStyle.TrackColor = Color.Green;

            stageProgress.NotStartedStepStyle.MarkerShapeType = Syncfusion.XForms.ProgressBar.StepShapeType.Circle;
            stageProgress.CompletedStepStyle.MarkerShapeType = Syncfusion.XForms.ProgressBar.StepShapeType.Circle;
            stageProgress.InProgressStepStyle.MarkerShapeType = Syncfusion.XForms.ProgressBar.StepShapeType.Circle;
            stageProgress.CompletedStepStyle.TrackColor = Color.Green;
            stageProgress.InProgressStepStyle.TrackColor = Color.Green;
            stageProgress.CompletedStepStyle.ProgressLineColor = Color.Green;

            return true;
        }



        /// <summary>
        /// Styles stepProgressBar like the stage bar but in dark green, with a square marker for
        /// the step in progress so it looks different from the circle markers on the stage bar.
        /// </summary>
        async Task<bool> SetStepBarStyle()
        {
            stepProgressBar.InProgressStepStyle.MarkerFillColor = Color.FromHex("#1D85AC");

            //Customize completed step
            stepProgressBar.CompletedStepStyle.MarkerContentFillColor = Color.White;
            stepProgressBar.CompletedStepStyle.MarkerFillColor = Color.DarkGreen;

            stepProgressBar.CompletedStepStyle.TrackColor = Color.DarkGreen;

            stepProgressBar.NotStartedStepStyle.MarkerShapeType = Syncfusion.XForms.ProgressBar.StepShapeType.Circle;
            stepProgressBar.CompletedStepStyle.MarkerShapeType = Syncfusion.XForms.ProgressBar.StepShapeType.Circle;
            stepProgressBar.InProgressStepStyle.MarkerShapeType = Syncfusion.XForms.ProgressBar.StepShapeType.Square;
            stepProgressBar.CompletedStepStyle.TrackColor = Color.DarkGreen;
            stepProgressBar.InProgressStepStyle.TrackColor = Color.DarkGreen;
            stepProgressBar.CompletedStepStyle.ProgressLineColor = Color.DarkGreen;

            return true;
        }







        void ConfigureDisplay()
        {
        }
    }
}
