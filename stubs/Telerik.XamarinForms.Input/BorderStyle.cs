// Stand-in for Telerik's input BorderStyle (not served): holds the border settings an entry is given.
using Xamarin.Forms;

namespace Telerik.XamarinForms.Input
{
    public class BorderStyle
    {
        public Color BorderColor { get; set; }
        public Thickness BorderThickness { get; set; }
        public double CornerRadius { get; set; }
    }
}
