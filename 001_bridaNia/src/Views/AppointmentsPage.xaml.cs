/*
 * Shows the appointments passed in at construction, binding them to the list view each time the
 * page appears. Selecting a row opens that appointment's confirmation page in a browser page, then
 * clears the selection. Pull-to-refresh waits 1.5 seconds and then hides the refreshing indicator.
 */
using bridaNia.Api.Models;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bridaNia.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AppointmentsPage : ContentPage
	{
        private List<AcuityAppointment> _Appointments;

		public AppointmentsPage(List<AcuityAppointment> appointments)
		{
			InitializeComponent ();
			_Appointments=appointments;
		}

        protected override void OnAppearing()
        {
            base.OnAppearing();

            lvAppointments.ItemsSource = _Appointments;
        }

        private void LvAppointments_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                // Clearing the selection below raises this event again with null, so this return
                // stops the handler from acting on its own reset.
                if (lvAppointments.SelectedItem == null) return;

                var item = (AcuityAppointment)lvAppointments.SelectedItem;

                Navigation.PushAsync(new BrowserPage("VIEW | EDIT", item.ConfirmationPage.ToString()));

                lvAppointments.SelectedItem = null;
            }
            catch (Exception)
            {
            }

            // Clearing here as well resets the selection even when the cast or navigation throws,
            // so the same row can be tapped again.
            lvAppointments.SelectedItem = null;
        }
        private void LvAppointments_OnRefreshing(object sender, EventArgs e)
        {
            DoRefresh();
        }

        private async void DoRefresh()
        {
            await System.Threading.Tasks.Task.Delay(1500);
            lvAppointments.IsRefreshing = false;
        }

    }
}
