// Stand-in for Telerik's RadDatePicker (not served): a Xamarin.Forms DatePicker.
using Xamarin.Forms;

namespace Telerik.XamarinForms.Input
{
    public class RadDatePicker : DatePicker
    {
        public Thickness BorderThickness { get; set; }
    }
}
