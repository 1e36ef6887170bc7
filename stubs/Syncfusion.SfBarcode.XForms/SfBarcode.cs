// Stand-in for Syncfusion's SfBarcode (not served): holds the text it encodes and shows it as a QR code image drawn with ZXing.Net.
using System.IO;
using Xamarin.Forms;
using ZXing;
using ZXing.QrCode;

namespace Syncfusion.SfBarcode.XForms
{
    /// <summary>
    /// Encodes Text as a QR code with ZXing and shows it as a BMP image, with the text in a label
    /// beneath. Symbology is ignored and QRCode is its only value, unlike Syncfusion's SfBarcode,
    /// which offers and draws many symbologies.
    /// </summary>
    public enum BarcodeSymbolType { QRCode }

    public class QRBarcodeSettings
    {
        /// <summary>Width of one module, in pixels.</summary>
        public int XDimension { get; set; } = 1;
    }

    public class SfBarcode : ContentView
    {
        readonly Image image = new Image();
        readonly Label label = new Label { HorizontalTextAlignment = TextAlignment.Center };

        public SfBarcode()
        {
            Content = new StackLayout { Children = { image, label } };
        }

        public string Text
        {
            get => label.Text;
            set
            {
                label.Text = value;
                image.Source = string.IsNullOrEmpty(value) ? null : ImageSource.FromStream(() => new MemoryStream(Draw()));
            }
        }

        public bool ShowText { get => label.IsVisible; set => label.IsVisible = value; }
        public BarcodeSymbolType Symbology { get; set; }
        public QRBarcodeSettings SymbologySettings { get; set; } = new QRBarcodeSettings();

        /// <summary>The QR code of Text as a 32-bit BMP, XDimension pixels a module.</summary>
        byte[] Draw()
        {
            var matrix = new QRCodeWriter().encode(Text, BarcodeFormat.QR_CODE, 0, 0);
            int scale = System.Math.Max(1, SymbologySettings.XDimension), width = matrix.Width * scale, height = matrix.Height * scale;
            var bmp = new MemoryStream();
            var w = new BinaryWriter(bmp);
            w.Write((byte)'B'); w.Write((byte)'M'); w.Write(54 + width * height * 4); w.Write(0); w.Write(54);
            w.Write(40); w.Write(width); w.Write(-height); w.Write((short)1); w.Write((short)32); w.Write(0);
            w.Write(width * height * 4); w.Write(2835); w.Write(2835); w.Write(0); w.Write(0);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    w.Write(matrix[x / scale, y / scale] ? 0xFF000000u : 0xFFFFFFFFu);
            w.Flush();
            return bmp.ToArray();
        }
    }
}
