/*
 * Shows the terms and conditions in a web view loaded from the URL given at construction. Tapping
 * accept broadcasts "AcceptedTCS" through MessagingCenter and pops this page off the navigation
 * stack.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bridaNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TermsAndConditionsPage : ContentPage
    {
        private string _url;

        public TermsAndConditionsPage(string url)
        {
            InitializeComponent();
            _url = url;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Assigned on every appearance, so the page reloads when it is shown again.
            webViewTerms.Source = _url;
        }

        async void Button_AcceptTermsAndConditions_Clicked(object sender, EventArgs e)
        {
            MessagingCenter.Send(this, "AcceptedTCS");

            await Navigation.PopAsync();
        }
    }
}
