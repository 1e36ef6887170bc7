// Stand-in for Xamarin.CommunityToolkit's AvatarView (not served): a round frame showing the Source image over the initials Text.
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views
{
    public class AvatarView : ContentView
    {
        readonly Frame frame;
        readonly Label label = new Label { HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
        readonly Image image = new Image { Aspect = Aspect.AspectFill };
        double size;

        public AvatarView()
        {
            frame = new Frame { Padding = 0, HasShadow = false, IsClippedToBounds = true, Content = new Grid { Children = { label, image } } };
            Content = frame;
        }

        public string Text
        {
            get => label.Text;
            set => label.Text = value;
        }

        /// <summary>Width and height of the round avatar.</summary>
        public double Size
        {
            get => size;
            set
            {
                size = value;
                WidthRequest = HeightRequest = value;
                frame.CornerRadius = (float)(value / 2);
            }
        }

        public Color Color
        {
            get => frame.BackgroundColor;
            set => frame.BackgroundColor = value;
        }

        public Color BorderColor
        {
            get => frame.BorderColor;
            set => frame.BorderColor = value;
        }

        public Color TextColor
        {
            get => label.TextColor;
            set => label.TextColor = value;
        }

        public ImageSource Source
        {
            get => image.Source;
            set => image.Source = value;
        }
    }
}
