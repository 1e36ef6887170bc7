/*
 * Shows the terms as a PDF in a Telerik viewer and sets its source from the constructor URL each
 * time the page appears. Accepting sends "AcceptedTCS" through MessagingCenter and pops the page.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Telerik.XamarinForms.PdfViewer;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bridaNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TermsAndConditionsPdfPage : ContentPage
    {
        private string _url;

        public TermsAndConditionsPdfPage(string url)
        {
            InitializeComponent();

            _url = url;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            
            LoadPdf(_url);
        }

        private async void LoadPdf(string Url)
        {
            // The source is set 50 ms later, after OnAppearing has returned.
            await Task.Delay(50);

            // Throws UriFormatException for a relative or malformed string.
            Uri pdfUri = new Uri(Url);

            pdfViewerControl.Source = pdfUri;
        }

        private async Task<Stream> DownloadPdfStream(string URL)
        {
            HttpClient client = new HttpClient();
            var response = await client.GetAsync(URL);
            // On 302 Found, one more GET goes to the absolute Location and its body is returned.
            // Any other status, including errors, returns the first response body.
            if (response.StatusCode == HttpStatusCode.Found)
            {
                var getResponse = await client.GetAsync(response.Headers.Location.AbsoluteUri);
                return await getResponse.Content.ReadAsStreamAsync();
            }
            else
            {
                return await response.Content.ReadAsStreamAsync();
            }
        }

        async void Button_AcceptTermsAndConditions_Clicked(object sender, EventArgs e)
        {
            MessagingCenter.Send(this, "AcceptedTCS");

            await Navigation.PopAsync();
        }
    }
}
