// Stand-in for Telerik's RadPdfViewer (not served): setting Source downloads the document, keeps it and says how many bytes it loaded.
using System;
using System.Net.Http;
using Xamarin.Forms;

namespace Telerik.XamarinForms.PdfViewer
{
    public class RadPdfViewer : ContentView
    {
        readonly Label label = new Label { Text = "No document" };
        Uri source;
        byte[] document;

        public RadPdfViewer()
        {
            Content = label;
        }

        public Uri Source { get => source; set { source = value; Load(value); } }

        async void Load(Uri uri)
        {
            label.Text = $"Loading {uri}";
            try
            {
                document = await new HttpClient().GetByteArrayAsync(uri);
                label.Text = $"PDF document loaded ({document.Length} bytes) from {uri}";
            }
            catch (HttpRequestException e)
            {
                label.Text = $"Could not load {uri}: {e.Message}";
            }
        }
    }
}
