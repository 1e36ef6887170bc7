/*
 * Code-behind for a page bound to its own credit card view model; the add-card button runs a timed
 * loading overlay and then pops the page off the navigation stack.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.ComponentModel;
using System.Threading.Tasks;
using bridaNia.ViewModels;
using Rg.Plugins.Popup.Services;
using Acr.UserDialogs;

namespace bridaNia.Views
{
    [DesignTimeVisible(false)]
    public partial class CreditCardPage : ContentPage
    {
        public CreditCardPage()
        {
            InitializeComponent();

            BindingContext = new CreditCardPageViewModel();
        }

        private async void ButtonAddCard_Clicked(object sender, EventArgs e)
        {
            // The second ShowLoading reuses the same overlay, so the user sees about three seconds
            // of messages in total.
            UserDialogs.Instance.ShowLoading("Storing Details", MaskType.Black);
            await Task.Delay(2000);
            UserDialogs.Instance.ShowLoading("Completed", MaskType.Black);
            await Task.Delay(1000);

            // The overlay is hidden before navigating back.
            UserDialogs.Instance.HideLoading();

            await Navigation.PopAsync();

        }
        
    }
}
