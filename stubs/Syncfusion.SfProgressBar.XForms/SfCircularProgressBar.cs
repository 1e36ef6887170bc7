// Stand-in for Syncfusion's SfCircularProgressBar (not served): shows Progress (0 to 100) as a percentage label.
using Xamarin.Forms;

namespace Syncfusion.XForms.ProgressBar
{
    public class SfCircularProgressBar : ContentView
    {
        readonly Label label = new Label { HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
        double progress;

        public SfCircularProgressBar()
        {
            Content = label;
            Progress = 0;
        }

        public double Progress { get => progress; set { progress = value; label.Text = $"{value}%"; } }
        /// <summary>
        /// ProgressColor and TrackColor are only stored here, while Syncfusion's bar draws its ring
        /// in them.
        /// </summary>
        public Color ProgressColor { get; set; }
        public Color TrackColor { get; set; }
    }
}
