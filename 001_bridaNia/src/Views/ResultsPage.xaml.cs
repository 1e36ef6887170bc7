/*
 * Shows the caller's list of test results, opens a popup for a tapped result, and lets
 * pull-to-refresh stop its spinner after a pause without reloading anything. The list is bound
 * each time the page appears. A helper downloads a PDF into memory and hands it to a plugin that
 * saves it under a random name and opens it.
 */
using bridaNia.Api.Models;
using bridaNia.Views.Patient.Popups;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.XamarinFormsSaveOpenPDFPackage;
using System.IO;

namespace bridaNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResultsPage : ContentPage
    {
        List<TestResult> _TestResults = new List<TestResult>();
        public ResultsPage(List<TestResult> testResults)
        {
            InitializeComponent();
            _TestResults = testResults;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            lvResults.ItemsSource = _TestResults;
        }

        private async void LvDocuments_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                // Clearing the selection below raises this event again with a null item, and this
                // check stops that second call from opening another popup.
                if (lvResults.SelectedItem == null)
                {
                    return;
                }

                TestNotificationPopup popup = new TestNotificationPopup((TestResult)lvResults.SelectedItem);
                await Navigation.PushPopupAsync(popup);

                lvResults.SelectedItem = null;
            }
            catch (Exception)
            {

            }

            // Also cleared here so the row is deselected and can be tapped again even if opening
            // the popup throws.
            lvResults.SelectedItem = null;
        }

        private async void ShowPdfAsync(string pdfURL)
        {
            var client = new HttpClient();
            var stream = await client.GetStreamAsync(pdfURL);
            using var memoryStream = new MemoryStream();
            await stream.CopyToAsync(memoryStream);

            await CrossXamarinFormsSaveOpenPDFPackage.Current.SaveAndView(Guid.NewGuid().ToString() + ".pdf", "application/pdf", memoryStream);
        }

        private void LvResults_OnRefreshing(object sender, EventArgs e)
        {
            DoRefresh();
        }

        private async void DoRefresh()
        {
            // The spinner stays visible for 1.5 seconds, then is turned off.
            await Task.Delay(1500);
            lvResults.IsRefreshing = false;
        }
    }
}
