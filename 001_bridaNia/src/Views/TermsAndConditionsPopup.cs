/*
 * Loads a terms page into a web view whenever this page appears. Pressing the accept button
 * broadcasts "AcceptedTCS" through MessagingCenter and then pops this page off the navigation
 * stack, so listeners must subscribe beforehand to learn of acceptance.
 */
#pragma warning disable CS0108
#pragma warning disable CS0162
#pragma warning disable CS1591
#pragma warning disable CS1701
namespace bridaNia.Views {
    using System;
    using Xamarin.Forms;
    
    /// <summary>
    ///TermsAndConditionsPopup
    /// </summary>
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class TermsAndConditionsPopup : global::Xamarin.Forms.ContentPage {
        
        public TermsAndConditionsPopup() {
            this.InitializeComponent();
        }
        
        protected override void OnAppearing() {
            base.OnAppearing();
            // Assigned on each appearance, so returning to this page reloads the terms.
            this.webViewTerms.Source = "https://terms-storage.example/appterms/TCS.html";

        }
        
        private async void Button_AcceptTermsAndConditions_Clicked(object sender, System.EventArgs e) {
            // Subscribers match on the sender type TermsAndConditionsPopup and this exact message
            // name, and the message has no payload.
            MessagingCenter.Send(this, "AcceptedTCS");
            await this.Navigation.PopAsync();
        }
        
        private void WebViewTerms_OnNavigated(object sender, WebNavigatedEventArgs e) {
            
        }
    }
}
