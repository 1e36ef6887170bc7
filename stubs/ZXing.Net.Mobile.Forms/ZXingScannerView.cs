// Stand-in for ZXing.Net.Mobile.Forms' ZXingScannerView (not served): while scanning and analyzing, decodes the images the person names.
using Xamarin.Forms;
using ZXing.Mobile;

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(Result result);

    public class ZXingScannerView : View
    {
        bool isScanning;
        bool isAnalyzing = true;
        bool asking;

        public event ScanResultDelegate OnScanResult;

        public bool IsScanning
        {
            get => isScanning;
            set { isScanning = value; Start(); }
        }

        public bool IsAnalyzing
        {
            get => isAnalyzing;
            set { isAnalyzing = value; Start(); }
        }

        void Start()
        {
            if (!IsScanning || !IsAnalyzing || asking) return;
            asking = true;
            Device.BeginInvokeOnMainThread(Scan);
        }

        /// <summary>One scan: stops at the first barcode; setting IsAnalyzing or IsScanning true again scans again.</summary>
        async void Scan()
        {
            var results = await ImageScanner.ScanAsync(() => IsScanning && IsAnalyzing);
            asking = false;
            if (results != null) OnScanResult?.Invoke(results[0]);
        }
    }
}
