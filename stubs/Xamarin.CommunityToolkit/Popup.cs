// Stand-in for Xamarin.CommunityToolkit's Popup (not served): a view holding the popup's content.
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views
{
    public class Popup : ContentView
    {
        // Closes the popup; nothing here shows one, so there is nothing to close.
        public void Dismiss(object result) { }
    }
}
