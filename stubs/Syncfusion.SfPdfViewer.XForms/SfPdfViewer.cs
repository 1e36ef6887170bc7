// Stand-in for Syncfusion's SfPdfViewer (not served): LoadDocument keeps the document and says how many bytes it loaded.
using System.IO;
using Xamarin.Forms;

namespace Syncfusion.SfPdfViewer.XForms
{
    public class SfPdfViewer : ContentView
    {
        readonly Label label = new Label { Text = "No document" };
        byte[] document;

        public SfPdfViewer()
        {
            Content = label;
        }

        public void LoadDocument(Stream stream)
        {
            var copy = new MemoryStream();
            stream.CopyTo(copy);
            document = copy.ToArray();
            label.Text = $"PDF document loaded ({document.Length} bytes)";
        }
    }
}
