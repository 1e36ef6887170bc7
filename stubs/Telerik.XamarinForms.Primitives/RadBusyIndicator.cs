// Stand-in for Telerik's RadBusyIndicator (not served): while IsBusy, shows a running ActivityIndicator in place of its Content.
using Xamarin.Forms;

namespace Telerik.XamarinForms.Primitives
{
    public enum AnimationType { Animation3, Animation6, DualRing }

    public class RadBusyIndicator : Grid
    {
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(RadBusyIndicator), false,
            propertyChanged: (b, o, n) => ((RadBusyIndicator)b).Show());
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(RadBusyIndicator), null,
            propertyChanged: (b, o, n) => ((RadBusyIndicator)b).Swap((View)o, (View)n));

        readonly ActivityIndicator animation = new ActivityIndicator();

        public RadBusyIndicator()
        {
            Children.Add(animation);
            Show();
        }

        public bool IsBusy { get => (bool)GetValue(IsBusyProperty); set => SetValue(IsBusyProperty, value); }
        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        /// <summary>
        /// Only stored: the ActivityIndicator looks the same whatever AnimationType is, unlike
        /// Telerik's, which switches animations by it.
        /// </summary>
        public AnimationType AnimationType { get; set; }
        public Color AnimationContentColor { get => animation.Color; set => animation.Color = value; }
        public double AnimationContentWidthRequest { get => animation.WidthRequest; set => animation.WidthRequest = value; }
        public double AnimationContentHeightRequest { get => animation.HeightRequest; set => animation.HeightRequest = value; }

        void Swap(View old, View content)
        {
            if (old != null) Children.Remove(old);
            if (content != null) Children.Insert(0, content);
            Show();
        }

        void Show()
        {
            animation.IsVisible = animation.IsRunning = IsBusy;
            if (Content != null) Content.IsVisible = !IsBusy;
        }
    }
}
