// Stand-in for Telerik's RadEntry (not served): a Xamarin.Forms Entry whose WatermarkText is its placeholder.
using Xamarin.Forms;

namespace Telerik.XamarinForms.Input
{
    public class RadEntry : Entry
    {
        public string WatermarkText { get => Placeholder; set => Placeholder = value; }
        public BorderStyle BorderStyle { get; set; }
    }
}
