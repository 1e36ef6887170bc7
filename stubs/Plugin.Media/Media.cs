// Stand-in for Xam.Plugin.Media (not served): the camera and the gallery are the person at the phone naming an image file ("photo"; "" cancels).
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using Phone = Xamarin.Essentials.Platform;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new Media();
    }

    class Media : IMedia
    {
        public bool IsCameraAvailable => true;
        public bool IsTakePhotoSupported => true;
        public bool IsPickPhotoSupported => true;

        public Task<bool> Initialize() => Task.FromResult(true);

        /// <summary>The photo "taken" is the named image, stored as Directory/Name in the phone's Pictures folder.</summary>
        public async Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            var source = await Phone.Ask("photo");
            if (string.IsNullOrWhiteSpace(source)) return null;
            var folder = Directory.CreateDirectory(Path.Combine(Phone.DataDirectory, "Pictures", options.Directory ?? "")).FullName;
            var path = Path.Combine(folder, options.Name ?? Path.GetFileName(source.Trim()));
            File.Copy(source.Trim(), path, true);
            return new MediaFile(path);
        }

        /// <summary>The photo picked from the gallery is the named image itself.</summary>
        public async Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
        {
            var source = await Phone.Ask("photo");
            return string.IsNullOrWhiteSpace(source) ? null : new MediaFile(Path.GetFullPath(source.Trim()));
        }
    }
}

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        bool IsPickPhotoSupported { get; }
        Task<bool> Initialize();
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
    }

    public enum PhotoSize { Small, Medium, Large }

    /// <summary>Where the photo is stored; the size and quality settings are kept, the image is stored as it came.</summary>
    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
        public bool RotateImage { get; set; }
        public PhotoSize PhotoSize { get; set; }
        public int CompressionQuality { get; set; }
        public int CustomPhotoSize { get; set; }
        public int MaxWidthHeight { get; set; }
    }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
        public int CompressionQuality { get; set; }
        public int CustomPhotoSize { get; set; }
        public int MaxWidthHeight { get; set; }
    }

    public class MediaFile
    {
        internal MediaFile(string path) => Path = path;
        public string Path { get; }
    }
}
