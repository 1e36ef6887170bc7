/*
 * Cycles the dashboard's consultation filter on each filter-button click, choosing the next filter
 * from the button's current text.
 */
using bridaNia.Models;
using bridaNia.ViewModels;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bridaNia
{
    public partial class DrDashboardPage : ContentPage
    {
        private void BtnFilter_OnClicked(object sender, EventArgs e)
        {
            // Each label maps to the next filter: ALL to paid, PAID to unpaid, UNPAID to all; any
            // other text makes the click do nothing.
            if (btnFilter.Text == "ALL")
            {
                UpdateConsultations("paid", true);
                return;
            }
            if (btnFilter.Text == "PAID")
            {
                UpdateConsultations("unpaid", true);
                return;
            }
            if (btnFilter.Text == "UNPAID")
            {
                UpdateConsultations("all", true);
                return;
            }
        }
    }
}
