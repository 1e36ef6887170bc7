/*
 * Shows a single image, given as a string at construction, in a popup page. The constructor stores
 * the string and, on iOS only, sets the grid's padding or margin by device model. The image source
 * is set each time the page appears, and the close handler pops the popup.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Extensions;

namespace bridaNia.Views.Patient.Misc
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImageViewerPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Set once in the constructor and read by OnAppearing.
        /// </summary>
        string _Url;

        public ImageViewerPopup(string URL)
        {
            InitializeComponent();
            string model = DeviceInfo.Model;
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                // Lowercased model names containing these identifiers, or equal to "iphone10,3",
                // get a 5-unit bottom padding.
                if (model.ToLower().Contains("iphone11") || model.ToLower() == "iphone10,3"|| model.ToLower().Contains("iphone12") || model.ToLower().Contains("iphone13"))
                {
                    // Every side of the returned Thickness is overwritten, so the device's actual
                    // insets are not used.
                    var safeInsets = On<iOS>().SafeAreaInsets();
                    safeInsets.Left = 0;
                    safeInsets.Right = 0;
                    safeInsets.Top = 0;
                    safeInsets.Bottom = 5;
                    pdfViewGrid.Padding = safeInsets;
                }
                else
                {
                    // All other iOS models get zero margin instead.
                    var safeInsets = On<iOS>().SafeAreaInsets();
                    safeInsets.Left = 0;
                    safeInsets.Right = 0;
                    safeInsets.Top = 0;
                    safeInsets.Bottom = 0;
                    pdfViewGrid.Margin = safeInsets;
                }

            }


            _Url = URL;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            LoadImage(_Url);
        }


        protected override void OnDisappearing()
        {
            base.OnDisappearing();

        }

        async void LoadImage(string Url)
        {
            Title = "";

            // The implicit string conversion makes an ImageSource: absolute non-file URIs load
            // remotely, other strings as file paths.
            imageControl.Source = Url;

        }

        async void Close_OnClicked(System.Object sender, System.EventArgs e)
        {
            await Navigation.PopPopupAsync();

        }




    }
}
