// Stand-in for FFImageLoading's SvgCachedImage (not served): an Image for the app's SVG art; art that is missing simply doesn't load.
using FFImageLoading.Forms;

namespace FFImageLoading.Svg.Forms
{
    public class SvgCachedImage : CachedImage
    {
    }
}
