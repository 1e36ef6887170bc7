/*
 * Shows the caller's list of test results, opens the selected result's certificate URL in a popup
 * PDF viewer, and ends pull-to-refresh after a fixed delay without reloading data. The list is
 * bound again each time the page appears.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using bridaNia.Api.Models;
using Plugin.XamarinFormsSaveOpenPDFPackage;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bridaNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentsPage
    {
        /// <summary>
        /// Kept from the constructor and set as the list source in OnAppearing.
        /// </summary>
        List<TestResult> _TestResults;

        public DocumentsPage(List<TestResult> testResults)
        {
            InitializeComponent();

            _TestResults = testResults;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            lvDocuments.ItemsSource = _TestResults;
        }

        private void LvDocuments_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                // Setting SelectedItem to null below fires this event again with no item, which
                // returns here.
                if (lvDocuments.SelectedItem == null)
                    return;

                var selectedResult = (TestResult)lvDocuments.SelectedItem;

                // ShowPdfAsync returns void, so the selection is cleared while the popup push may
                // still be running.
                ShowPdfAsync(selectedResult.CertificateUrl);
                lvDocuments.SelectedItem = null;
            }
            catch (System.Exception ex)
            {

            }

            // Also runs after a caught exception, so the same row can be tapped again.
            lvDocuments.SelectedItem = null;
        }

        private async void ShowPdfAsync(string pdfURL)
        {
            try
            {
                await Navigation.PushPopupAsync(new Views.Patient.Misc.PdfViewerPopup(pdfURL));
            }
            catch (Exception ex)
            {

            }

        }

        void LvDocuments_OnRefreshing(System.Object sender, System.EventArgs e)
        {
            DoRefresh();
        }

        private async void DoRefresh()
        {
            // The refresh spinner stays for 1.5 seconds, then stops.
            await Task.Delay(1500);
            lvDocuments.IsRefreshing = false;
        }
    }
}
