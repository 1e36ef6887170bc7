/*
 * Shows a Syncfusion step progress bar for the self-testing flow. The constructor builds the XAML
 * layout, styles the step markers and tracks, and then marks the first step as the current one.
 */
using System.Diagnostics.CodeAnalysis;
using Syncfusion.XForms.ProgressBar;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bridaNia.Views.Patient.SelfTesting
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelfTestingProgressBarView : ContentView
    {
        public SelfTestingProgressBarView()
        {
            // This must run first because it creates stepProgress and step1 from the XAML, which
            // the styling and status lines below then use.
            this.InitializeComponent();

            this.SetProgressBarStyle();

            SubscribeMC();
            // Setting step1 to in progress gives it the orange-red circular marker defined in
            // SetProgressBarStyle.
            this.step1.Status = StepStatus.InProgress;
        }

        public void SubscribeMC()
        {
        }

        // Step Progress
        private async System.Threading.Tasks.Task<bool> SetProgressBarStyle()
        {
            // Completed steps get a white tick on a green circle with green tracks and lines, and
            // in-progress steps get orange-red circles, so done and current steps differ by
            // colour.
            this.stepProgress.InProgressStepStyle.MarkerFillColor = Color.OrangeRed;
            this.stepProgress.CompletedStepStyle.MarkerContentType = StepContentType.Tick;
            this.stepProgress.CompletedStepStyle.MarkerContentFillColor = Color.White;
            this.stepProgress.CompletedStepStyle.MarkerFillColor = Color.Green;
            this.stepProgress.CompletedStepStyle.TrackColor = Color.Green;
            this.stepProgress.NotStartedStepStyle.MarkerShapeType = StepShapeType.Circle;
            this.stepProgress.CompletedStepStyle.MarkerShapeType = StepShapeType.Circle;
            this.stepProgress.InProgressStepStyle.MarkerShapeType = StepShapeType.Circle;
            this.stepProgress.CompletedStepStyle.TrackColor = Color.Green;
            this.stepProgress.InProgressStepStyle.TrackColor = Color.Green;
            this.stepProgress.CompletedStepStyle.ProgressLineColor = Color.Green;
            return true;
        }
    }
}
