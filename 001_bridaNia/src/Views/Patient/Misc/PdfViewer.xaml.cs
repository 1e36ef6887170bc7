/*
 * Shows a PDF fetched from a URL in the page's PDF viewer control. The URL is stored at
 * construction, and each time the page appears it is downloaded again and loaded into the viewer.
 * On leaving, the page writes a marker into shared static data and then broadcasts a closing
 * message.
 */
using bridaNia.Helpers;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Syncfusion.SfPdfViewer.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.IO;

namespace bridaNia.Views.Patient.Misc
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PdfViewer : ContentPage
    {
        Stream fileStream;
        string _Url;

        public PdfViewer(string URL)
        {
            InitializeComponent();
            _Url = URL;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Runs on every appearance, so coming back to this page downloads the document again.
            LoadPdf(_Url);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // The marker is set before the message goes out, so subscribers that read it while
            // handling the message see the new value.
            StaticData._CertificateUrlToShow = "was_showing_pdf";
            MessagingCenter.Send(this, "PdfViewer:Closing");
        }

        async void LoadPdf(string Url)
        {
            Stream _fileStream;
            try
            {
                _fileStream = await DownloadPdfStream(Url);
            }
            catch (Exception)
            {
                // Any download failure ends here silently, leaving the viewer empty and the title
                // unchanged.
                return;
            }

            pdfViewerControl.LoadDocument(_fileStream);
            // The title is cleared only after a successful load.
            this.Title = "";
        }

        private async Task<Stream> DownloadPdfStream(string URL)
        {
            var httpClient = new HttpClient();
            var response = await httpClient.GetAsync(URL);

            if (response.StatusCode == System.Net.HttpStatusCode.Found) // 302: a new request to the redirected link is needed
            {
                // Only one redirect is followed this way.
                var redirectUrl = response.Headers.Location.AbsoluteUri;
                var anotherResponse = await httpClient.GetAsync(redirectUrl);
                return await anotherResponse.Content.ReadAsStreamAsync();  // Return the PDF stream
            }

            return await response.Content.ReadAsStreamAsync();   // Return the PDF stream
        }
    }
}
