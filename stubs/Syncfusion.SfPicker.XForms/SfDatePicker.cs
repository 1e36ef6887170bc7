// Stand-in for Syncfusion's SfDatePicker (not served): while IsOpen, shows its header, a Xamarin.Forms DatePicker and OK/CANCEL buttons, and raises their events.
using System;
using Xamarin.Forms;

namespace Syncfusion.XForms.Pickers
{
    public enum DateFormat { M_d_yyyy }

    /// <summary>
    /// Empty in this stub; Syncfusion's DateChangedEventArgs carries the old and new dates.
    /// </summary>
    public class DateChangedEventArgs : EventArgs { }

    public class SfDatePicker : ContentView
    {
        public static readonly BindableProperty IsOpenProperty = BindableProperty.Create(nameof(IsOpen), typeof(bool), typeof(SfDatePicker), false,
            propertyChanged: (b, o, n) => ((SfDatePicker)b).Content.IsVisible = (bool)n);

        readonly Label header = new Label();
        readonly DatePicker picker = new DatePicker();
        readonly Button ok = new Button { Text = "OK" };
        readonly Button cancel = new Button { Text = "CANCEL" };
        readonly StackLayout footer;
        DateFormat format;

        public SfDatePicker()
        {
            footer = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { cancel, ok } };
            Content = new StackLayout { IsVisible = false, Children = { header, picker, footer } };
            picker.DateSelected += (s, e) => DateSelected?.Invoke(this, new DateChangedEventArgs());
            ok.Clicked += (s, e) => OkButtonClicked?.Invoke(this, new DateChangedEventArgs());
            cancel.Clicked += (s, e) => CancelButtonClicked?.Invoke(this, new DateChangedEventArgs());
        }

        public event EventHandler<DateChangedEventArgs> DateSelected;
        public event EventHandler<DateChangedEventArgs> OkButtonClicked;
        public event EventHandler<DateChangedEventArgs> CancelButtonClicked;

        public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }
        public DateTime Date { get => picker.Date; set => picker.Date = value; }
        public DateTime MinimumDate { get => picker.MinimumDate; set => picker.MinimumDate = value; }
        public DateTime MaximumDate { get => picker.MaximumDate; set => picker.MaximumDate = value; }
        /// <summary>
        /// Syncfusion's DateFormat has many layouts, but here the one member M_d_yyyy becomes the
        /// DatePicker format string M/d/yyyy by swapping underscores for slashes.
        /// </summary>
        public DateFormat Format { get => format; set { format = value; picker.Format = value.ToString().Replace('_', '/'); } }
        public bool ShowFooter { get => footer.IsVisible; set => footer.IsVisible = value; }
        public Color OkButtonColor { get => ok.TextColor; set => ok.TextColor = value; }
        public Color CancelButtonColor { get => cancel.TextColor; set => cancel.TextColor = value; }
        public Color BorderColor { get; set; }

        public string HeaderText { get => header.Text; set => header.Text = value; }
        public string HeaderFontFamily { get => header.FontFamily; set => header.FontFamily = value; }
        public double HeaderFontSize { get => header.FontSize; set => header.FontSize = value; }
        public Color HeaderBackgroundColor { get => header.BackgroundColor; set => header.BackgroundColor = value; }

        public string SelectedItemFontFamily { get => picker.FontFamily; set => picker.FontFamily = value; }
        public double SelectedItemFontSize { get => picker.FontSize; set => picker.FontSize = value; }
        public FontAttributes SelectedItemFontAttribute { get => picker.FontAttributes; set => picker.FontAttributes = value; }
        public Color SelectedItemTextColor { get => picker.TextColor; set => picker.TextColor = value; }
        /// <summary>
        /// Only stored: the single DatePicker has no unselected items, so these three settings
        /// change nothing, unlike Syncfusion's spinner columns.
        /// </summary>
        public string UnselectedItemFontFamily { get; set; }
        public double UnselectedItemFontSize { get; set; }
        public Color UnselectedItemTextColor { get; set; }
    }
}
