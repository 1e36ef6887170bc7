// Stand-in for Syncfusion's SfBusyIndicator (not served): shows Title while IsBusy, hidden otherwise; each title it shows is also told to the person.
using Xamarin.Forms;

namespace Syncfusion.SfBusyIndicator.XForms
{
    public enum AnimationTypes { ECG, HorizontalPulsingBox, Movie, MovieTimer }

    public class SfBusyIndicator : ContentView
    {
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(SfBusyIndicator), false,
            propertyChanged: (b, o, n) => { ((SfBusyIndicator)b).IsVisible = (bool)n; ((SfBusyIndicator)b).TellTitle(); });
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(SfBusyIndicator), null,
            propertyChanged: (b, o, n) => { ((SfBusyIndicator)b).title.Text = (string)n; ((SfBusyIndicator)b).TellTitle(); });

        readonly Label title = new Label { HorizontalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.Center };

        public SfBusyIndicator()
        {
            IsVisible = false;
            Content = title;
        }

        // A message shown only while busy (e.g. an error held for two seconds) reaches the console too.
        void TellTitle()
        {
            if (IsBusy && !string.IsNullOrEmpty(Title)) Xamarin.Essentials.Platform.Tell("[busy] " + Title);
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
