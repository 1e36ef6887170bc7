// Stand-in for Plugin.XamarinFormsSaveOpenPDFPackage (not served): saves the file in the app's data folder and says where it opened it.
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Phone = Xamarin.Essentials.Platform;

namespace Plugin.XamarinFormsSaveOpenPDFPackage
{
    public static class CrossXamarinFormsSaveOpenPDFPackage
    {
        public static SaveOpenPdf Current { get; } = new SaveOpenPdf();
    }

    public class SaveOpenPdf
    {
        public async Task SaveAndView(string fileName, string contentType, MemoryStream stream)
        {
            var path = Path.Combine(FileSystem.AppDataDirectory, fileName);
            await File.WriteAllBytesAsync(path, stream.ToArray());
            Phone.Tell("[viewer] " + contentType + " " + path);
        }
    }
}
