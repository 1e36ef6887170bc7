/*
 * Shows a camera page that reads barcodes, joins the decoded values into one string, gives it to
 * the supplied scanning component for validation, then closes itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using GoogleVisionBarCodeScanner;
using bridaNia.Views.Patient.SelfTesting.Components;


namespace bridaNia
{
    public partial class XfBarcodeScannerTestPage : ContentPage
    {
        Component_ScanBarcode _scanbarcodeView;

        public XfBarcodeScannerTestPage(Component_ScanBarcode scanbarcodeView)
        {
            InitializeComponent();
            this._scanbarcodeView = scanbarcodeView;
            GoogleVisionBarCodeScanner.Methods.SetSupportBarcodeFormat(BarcodeFormats.All);
        }

        private void CameraView_OnDetected(object sender, OnDetectedEventArg e)
        {
            List<BarcodeResult> barcodeResults = e.BarcodeResults;
            // Any exception in the loop is swallowed, so whatever was appended so far, possibly
            // empty, is still validated.
            string result = string.Empty;
            try
            {
                for (int i = 0; i < barcodeResults.Count; i++)
                {
                    // Values are joined with no separator, so codes 12 and 34 yield 1234.
                    result += barcodeResults[i].DisplayValue;
                }
            }
            catch (Exception) { }

            // Validation and navigation run on the main thread, and the page is popped only after
            // ValidateBarcode returns.
            Device.BeginInvokeOnMainThread(async () =>
            {
                _scanbarcodeView.ValidateBarcode(result);
                
                await Navigation.PopAsync();
            });
        }
    }
}
