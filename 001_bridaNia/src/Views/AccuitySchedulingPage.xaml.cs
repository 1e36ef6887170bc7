/*
 * Builds a scheduling URL from the current user's details each time the page appears and loads it
 * into a web view. When an appointment saved earlier in secure storage belongs to the same email,
 * its phone and "Personal Information" form values are added as extra query fields. The navigation
 * events keep the busy indicator in step with page loads.
 */
using System;
using System.Net.Http;
using bridaNia.Api.Models;
using bridaNia.Helpers;
using bridaNia.Services;
using Xamarin.Forms.Internals;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Refit;
using Syncfusion.SfBusyIndicator.XForms;

namespace bridaNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccuitySchedulingPage : ContentPage
    {
        public AccuitySchedulingPage()
        {
            InitializeComponent();
        }        

        protected override void OnAppearing()
        {
            base.OnAppearing();

            PopulateAcuityAndOpenWebView();
        }

        /// <summary>
        /// Called from OnAppearing without being awaited, so the URL is rebuilt on every
        /// appearance. IsBusy stays true until the web view reports a finished navigation.
        /// </summary>
        private async void PopulateAcuityAndOpenWebView()
        {
            this.IsBusy = true;

            var user = UserMethods.GetCurrentUser();
            string urlVal = await SystemMethods.FetchSystemUrlAsync("acuity_url");
            // Values are URL encoded (here and below) so that a space, ampersand or plus sign in
            // them does not change the query string.
            urlVal = $"{urlVal}?firstName={Uri.EscapeDataString(user.Name ?? string.Empty)}&lastName={Uri.EscapeDataString(user.Surname ?? string.Empty)}&email={Uri.EscapeDataString(user.Email ?? string.Empty)}";

            var acuityService = new AcuityService();
            var lastAcuityCreated = await acuityService.GetLastAcuityAppointmentFromSecureStorageAsync();

            var needToCreateNew = false;
            if (lastAcuityCreated == null)
            {
                needToCreateNew = true;
            }
            else
            {
                needToCreateNew = lastAcuityCreated.Email.ToLower() != user.Email.ToLower();
            }

            if (lastAcuityCreated != null && !needToCreateNew) 
            {
                // For example, a stored phone "+1 555" is added as "%2B1%20555".
                urlVal = $"{urlVal}&phone={Uri.EscapeDataString(lastAcuityCreated.Phone ?? string.Empty)}";

                foreach (var form in lastAcuityCreated.Forms)
                {
                    // Only a form named exactly "Personal Information" adds fields, and other
                    // forms are ignored.
                    if (form.Name == "Personal Information")
                    {
                        // Each value becomes "&field:<FieldId>=<value>". For example, FieldId 7
                        // with "Ann Lee" gives "&field:7=Ann%20Lee".
                        foreach (var val in form.Values)
                            urlVal += $"&field:{val.FieldId}={Uri.EscapeDataString(val.Value ?? string.Empty)}";
                    }
                }
            }

            // Setting Source starts navigation, which raises the two handlers below.
            webScheduleAppointment.Source = urlVal;
        }

        /// <summary>
        /// Runs for every load inside the web view, including links tapped there, and the Navigated
        /// handler clears the flag again.
        /// </summary>
        void WebScheduleAppointment_OnNavigating(System.Object sender, Xamarin.Forms.WebNavigatingEventArgs e)
        {
            this.IsBusy = true;
        }

        void WebScheduleAppointment_OnNavigated(System.Object sender, Xamarin.Forms.WebNavigatedEventArgs e)
        {
            this.IsBusy = false;
        }
    }
}
