// Stand-in for ImageCircle's CircleImage (not served): an Image that keeps the border a phone would draw round it.
using Xamarin.Forms;

namespace ImageCircle.Forms.Plugin.Abstractions
{
    public class CircleImage : Image
    {
        public Color BorderColor { get; set; }
        public int BorderThickness { get; set; }
    }
}
