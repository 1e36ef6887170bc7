// Stand-in for Xamarin.CommunityToolkit's Popup (not served): a view holding the popup's content.
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views
{
    public class Popup : ContentView
    {
    }
}
