// Stand-in for Syncfusion's SfBusyIndicator (not served): shows Title while IsBusy, hidden otherwise.
using Xamarin.Forms;

namespace Syncfusion.SfBusyIndicator.XForms
{
    public enum AnimationTypes { ECG, HorizontalPulsingBox, Movie, MovieTimer }

    public class SfBusyIndicator : ContentView
    {
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(SfBusyIndicator), false,
            propertyChanged: (b, o, n) => ((SfBusyIndicator)b).IsVisible = (bool)n);
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(SfBusyIndicator), null,
            propertyChanged: (b, o, n) => ((SfBusyIndicator)b).title.Text = (string)n);

        readonly Label title = new Label { HorizontalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.Center };

        public SfBusyIndicator()
        {
            IsVisible = false;
            Content = title;
        }

        public bool IsBusy { get => (bool)GetValue(IsBusyProperty); set => SetValue(IsBusyProperty, value); }
        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public Color TextColor { get => title.TextColor; set => title.TextColor = value; }
        public double TextSize { get => title.FontSize; set => title.FontSize = value; }
        public string FontFamily { get => title.FontFamily; set => title.FontFamily = value; }
        public AnimationTypes AnimationType { get; set; }
        public double Duration { get; set; }
        public double ViewBoxWidth { get; set; }
        public double ViewBoxHeight { get; set; }
    }
}
