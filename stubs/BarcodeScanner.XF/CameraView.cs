// Stand-in for BarcodeScanner.XF's Google Vision CameraView (not served): decodes the images the person names, with ZXing.Mobile.ImageScanner.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using ZXing.Mobile;
using Phone = Xamarin.Essentials.Platform;

namespace GoogleVisionBarCodeScanner
{
    public enum BarcodeFormats { All }

    public static class Methods
    {
        /// <summary>The stand-in's decoder tries every format ZXing.Net knows, which is what All asks for.</summary>
        public static void SetSupportBarcodeFormat(BarcodeFormats formats)
        {
        }
    }

    public class BarcodeResult
    {
        public string DisplayValue { get; set; }
    }

    public class OnDetectedEventArg : EventArgs
    {
        public List<BarcodeResult> BarcodeResults { get; set; }
    }

    /// <summary>Starts looking once it is on screen and raises OnDetected with every barcode of the first image that has any.</summary>
    public class CameraView : View
    {
        public CameraView()
        {
            Device.BeginInvokeOnMainThread(Scan);
        }

        public event EventHandler<OnDetectedEventArg> OnDetected;

        public bool VibrationOnDetected { get; set; }
        public float RequestedFPS { get; set; }
        public int ScanInterval { get; set; }

        async void Scan()
        {
            var results = await ImageScanner.ScanAsync(() => true);
            if (results == null) return;
            if (VibrationOnDetected) Phone.Tell("[vibrate]");
            var barcodes = results.Select(r => new BarcodeResult { DisplayValue = r.Text }).ToList();
            OnDetected?.Invoke(this, new OnDetectedEventArg { BarcodeResults = barcodes });
        }
    }
}
