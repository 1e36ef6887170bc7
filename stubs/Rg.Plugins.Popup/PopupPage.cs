// Stand-in for Rg.Plugins.Popup's PopupPage (not served): a ContentPage shown above the current page until popped.
using Rg.Plugins.Popup.Animations;
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://rotorgames.com", "Rg.Plugins.Popup.Pages")]
[assembly: XmlnsDefinition("http://rotorgames.com", "Rg.Plugins.Popup.Animations")]

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        /// <summary>How the popup would move in and out; kept as set, nothing is drawn here.</summary>
        public ScaleAnimation Animation { get; set; }
    }
}
