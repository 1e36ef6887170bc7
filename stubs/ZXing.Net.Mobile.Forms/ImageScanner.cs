// Stand-in for ZXing.Net.Mobile's camera scanning: the person at the phone names an image file and ZXing.Net decodes it.
using System;
using System.IO;
using System.Threading.Tasks;
using StbImageSharp;
using Phone = Xamarin.Essentials.Platform;

namespace ZXing.Mobile
{
    /// <summary>The camera of both scanner stand-ins (this one and BarcodeScanner.XF).</summary>
    public static class ImageScanner
    {
        /// <summary>Asks for images ("scan") until one holds a barcode; null once the answer is "" or keepAsking turns false.</summary>
        public static async Task<Result[]> ScanAsync(Func<bool> keepAsking)
        {
            while (keepAsking())
            {
                var path = await Phone.Ask("scan");
                if (string.IsNullOrWhiteSpace(path) || !keepAsking()) return null;
                try
                {
                    var results = Decode(path.Trim());
                    if (results.Length > 0) return results;
                    Phone.Tell("[scanner] no barcode in " + path.Trim());
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is InvalidOperationException)
                {
                    Phone.Tell("[scanner] cannot read " + path.Trim() + ": " + e.Message);
                }
            }
            return null;
        }

        /// <summary>Every barcode ZXing.Net finds in the image file (PNG, JPEG, BMP, GIF...).</summary>
        public static Result[] Decode(string path)
        {
            ImageResult image;
            using (var stream = File.OpenRead(path))
                image = ImageResult.FromStream(stream, ColorComponents.RedGreenBlueAlpha);
            var source = new RGBLuminanceSource(image.Data, image.Width, image.Height, RGBLuminanceSource.BitmapFormat.RGBA32);
            var reader = new BarcodeReaderGeneric { AutoRotate = true };
            reader.Options.TryHarder = true;
            return reader.DecodeMultiple(source) ?? new Result[0];
        }
    }
}
