/*
 * Navigation page built from compiled XAML; both constructors load its markup, one also starting
 * the stack with a given root page.
 */
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace bridaNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomNavigationPage : Xamarin.Forms.NavigationPage
    {
        public CustomNavigationPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The base constructor sets root as the first page before the markup loads.
        /// </summary>
        public CustomNavigationPage(Xamarin.Forms.Page root) : base(root)
        {
            InitializeComponent();
        }
    }
}
