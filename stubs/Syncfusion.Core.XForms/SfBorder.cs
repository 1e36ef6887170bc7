// Stand-in for Syncfusion's SfBorder (not served): a content view that holds the border settings the app gives it.
using Xamarin.Forms;

namespace Syncfusion.XForms.Border
{
    public class SfBorder : ContentView
    {
        public Thickness CornerRadius { get; set; }
        public double BorderWidth { get; set; }
        public Color BorderColor { get; set; }
        public bool HasShadow { get; set; }
        public Color ShadowColor { get; set; }
    }
}
