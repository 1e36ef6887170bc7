// Stand-in for FFImageLoading's CachedImage (not served): a plain Xamarin.Forms Image (the app binds CachedImage.SourceProperty).
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
    }
}
