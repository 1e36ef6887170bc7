/*
 * Sets up a tabbed page that hides any enclosing navigation bar and pads its content by the iOS
 * safe-area insets on top and bottom only.
 */
using System.Security;
using bridaNia.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using TabbedPage = Xamarin.Forms.TabbedPage;
using NavigationPage = Xamarin.Forms.NavigationPage;

namespace bridaNia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainTabbedPageD : TabbedPage
    {

        public MainTabbedPageD()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            // Left and right are zeroed before this becomes Padding, so content reaches both side
            // edges.
            var safeArea = On<Xamarin.Forms.PlatformConfiguration.iOS>().SafeAreaInsets();
            safeArea.Left = 0;
            safeArea.Right = 0;
            Padding = safeArea;


        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
    }
}
