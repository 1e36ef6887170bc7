/*
 * Shows one web address under a given title: the constructor stores both and sets the busy flag,
 * OnAppearing loads the address, and a finished navigation clears the flag.
 */
using System;
using Syncfusion.SfBusyIndicator.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace bridaNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BrowserPage : ContentPage
    {
        String _URL = "";
        String _Title = "";

        public BrowserPage(String title, String url)
        {   
            InitializeComponent();
            _URL = url;
            _Title = title;
            this.Title = _Title; 
            this.IsBusy = true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Set on every appearance, so returning to the page loads the stored address again.
            webView.Source = _URL;
        }

        /// <summary>
        /// Any completed navigation clears the busy flag.
        /// </summary>
        void WebView_OnNavigated(System.Object sender, Xamarin.Forms.WebNavigatedEventArgs e)
        {
            this.IsBusy = false;
        }
    }
}
