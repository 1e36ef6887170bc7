/*
 * Shows a PDF fetched from a URL inside a popup page. The constructor adjusts the grid spacing on
 * iOS and stores the URL. Each time the page appears, LoadPdf downloads the document and hands the
 * stream to the viewer control, and any failure becomes an error alert. The download follows one
 * 302 Found redirect by hand. The close button pops the popup off the popup navigation stack.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Extensions;
using Syncfusion.SfBusyIndicator.XForms;
using Syncfusion.SfPdfViewer.XForms;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace bridaNia.Views.Patient.Misc
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PdfViewerPopup
    {
        private Stream fileStream;

        private string _Url;
        public PdfViewerPopup(string URL)
        {
            InitializeComponent();

            string model = Xamarin.Essentials.DeviceInfo.Model;
            if (Xamarin.Essentials.DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.iOS)
            {
                // Model strings are lowercased before comparison. Every side of the copied
                // safe-area insets is then overwritten, so matching models get padding of 0,0,0,5
                // and all other iOS devices get a margin of all zeros.
                if (model.ToLower().Contains("iphone11") || model.ToLower() == "iphone10,3"|| model.ToLower().Contains("iphone12")|| model.ToLower().Contains("iphone13"))
                {
                    Thickness pdfViewGridPadding = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(this.On<Xamarin.Forms.PlatformConfiguration.iOS>());
                    pdfViewGridPadding.Left = 0;
                    pdfViewGridPadding.Right = 0;
                    pdfViewGridPadding.Top = 0;
                    pdfViewGridPadding.Bottom = 5;

                    pdfViewGrid.Padding = pdfViewGridPadding;
                }
                else
                {
                    Thickness pdfViewGridMargin = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(this.On<Xamarin.Forms.PlatformConfiguration.iOS>());
                    pdfViewGridMargin.Left = 0;
                    pdfViewGridMargin.Right = 0;
                    pdfViewGridMargin.Top = 0;
                    pdfViewGridMargin.Bottom = 0;

                    pdfViewGrid.Margin = pdfViewGridMargin;
                }
            }
            _Url = URL;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // LoadPdf is async void and is not awaited, so OnAppearing returns before the download
            // ends. Each reappearance of the page starts a fresh download.
            LoadPdf(_Url);
        }


        protected override void OnDisappearing()
        {
            base.OnDisappearing();

        }


        private async void LoadPdf(string Url)
        {
            try
            {
                // Exceptions from both the download and LoadDocument land in this catch, since an
                // async void method cannot pass them to its caller.
                pdfViewerControl.LoadDocument(await DownloadPdfStream(Url));
                Title = "";
            }
            catch (Exception)
            {
                await DisplayAlert("Error", "The document could not be loaded.", "OK");
            }
        }

        private async Task<Stream> DownloadPdfStream(string URL)
        {
            HttpClient httpClient = new HttpClient();
            HttpResponseMessage httpResponse = await httpClient.GetAsync(URL);
            // Only a 302 Found response triggers a second request, which goes to the absolute URI
            // in the Location header. For any other status, including errors, the body is returned
            // as it is and handed to the viewer.
            if(httpResponse.StatusCode == HttpStatusCode.Found)
            {
                HttpResponseMessage httpResponse2 = await httpClient.GetAsync(httpResponse.Headers.Location.AbsoluteUri);
                return await httpResponse2.Content.ReadAsStreamAsync();
            }
            return await httpResponse.Content.ReadAsStreamAsync();
        }

        //To close the popup
        async void Close_OnClicked(System.Object sender, System.EventArgs e)
        {
            // Uses the Rg.Plugins.Popup navigation extension to remove this popup.
            await Navigation.PopPopupAsync();
        }

    }
}
