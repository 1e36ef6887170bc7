// Stand-in for Syncfusion's SfStepProgressBar (not served): a row of StepViews, each showing its texts and status.
using Xamarin.Forms;

namespace Syncfusion.XForms.ProgressBar
{
    public enum StepStatus { NotStarted, InProgress, Completed }

    public enum StepContentType { Dot, Tick }

    public enum StepShapeType { Circle, Square }

    public class StepStyle
    {
        public Color MarkerFillColor { get; set; }
        public Color MarkerContentFillColor { get; set; }
        public StepContentType MarkerContentType { get; set; }
        public StepShapeType MarkerShapeType { get; set; }
        public Color TrackColor { get; set; }
        public Color ProgressLineColor { get; set; }
    }

    /// <summary>
    /// Unlike Syncfusion's bar, which draws markers and track lines from these styles, this stub
    /// only stores them, and each StepView renders as plain text.
    /// </summary>
    public class SfStepProgressBar : StackLayout
    {
        public double ProgressAnimationDuration { get; set; }
        public StepStyle NotStartedStepStyle { get; } = new StepStyle();
        public StepStyle InProgressStepStyle { get; } = new StepStyle();
        public StepStyle CompletedStepStyle { get; } = new StepStyle();
    }

    public class StepView : ContentView
    {
        readonly Label label = new Label();
        string primaryText, secondaryText;
        StepStatus status;

        public StepView()
        {
            Content = label;
            Show();
        }

        public string PrimaryText { get => primaryText; set { primaryText = value; Show(); } }
        public string SecondaryText { get => secondaryText; set { secondaryText = value; Show(); } }
        public StepStatus Status { get => status; set { status = value; Show(); } }

        void Show() => label.Text = $"{PrimaryText} {SecondaryText} ({Status})";
    }
}
