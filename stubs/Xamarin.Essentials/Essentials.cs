// Stand-in for Xamarin.Essentials: the served package throws NotImplementedInReferenceAssemblyException
// off a phone, so this assembly keeps the members the app calls and does their work on this machine.
// Platform is the phone stand-in's side: which platform the app sees, the data folder, and how a
// question (a photo's path) reaches the person at the phone.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static DevicePlatform Kind = DevicePlatform.Android;
        public static string DataDirectory = Path.Combine(Path.GetTempPath(), "bridaNia-phone");
        public static string Version = "1.0";
        /// <summary>Asks the person at the phone; the answer is a line of text ("" for none).</summary>
        public static Func<string, Task<string>> Ask = prompt => Task.FromResult("");
        /// <summary>Tells the person at the phone what the platform did (a browser opened, ...).</summary>
        public static Action<string> Tell = Console.WriteLine;

        internal static string PathOf(string name)
        {
            Directory.CreateDirectory(DataDirectory);
            return Path.Combine(DataDirectory, name);
        }
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string name;
        DevicePlatform(string name) => this.name = name;
        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");
        public bool Equals(DevicePlatform other) => name == other.name;
        public override bool Equals(object obj) => obj is DevicePlatform p && Equals(p);
        public override int GetHashCode() => name?.GetHashCode() ?? 0;
        public override string ToString() => name;
        public static bool operator ==(DevicePlatform a, DevicePlatform b) => a.Equals(b);
        public static bool operator !=(DevicePlatform a, DevicePlatform b) => !a.Equals(b);
    }

    public enum DeviceType { Unknown, Physical, Virtual }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform => Essentials.Platform.Kind;
        /// <summary>
        /// A fixed name per platform, where Essentials reports the device's real model.
        /// </summary>
        public static string Model => Platform == DevicePlatform.iOS ? "iPhone" : "Phone";
        /// <summary>
        /// Always Physical here; Essentials reports Virtual on an emulator.
        /// </summary>
        public static DeviceType DeviceType => DeviceType.Physical;
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density) { Width = width; Height = height; Density = density; }
        public double Width { get; }
        public double Height { get; }
        public double Density { get; }
    }

    public static class DeviceDisplay
    {
        /// <summary>
        /// Fixed at 1080 by 2340 pixels at density 3, whatever the screen; Essentials reads the
        /// actual display.
        /// </summary>
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(1080, 2340, 3);
    }

    public static class VersionTracking
    {
        public static string CurrentVersion => Platform.Version;
        /// <summary>
        /// Does nothing, unlike Essentials, which records the version history; CurrentVersion just
        /// returns Platform.Version.
        /// </summary>
        public static void Track() { }
    }

    /// <summary>Key/value containers kept in one file of the data folder, so a restart keeps them.</summary>
    public static class Preferences
    {
        const string DefaultContainer = "";
        static readonly object gate = new object();

        internal static Dictionary<string, Dictionary<string, string>> Load(string file)
        {
            var path = Platform.PathOf(file);
            return File.Exists(path)
                ? JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(path))
                : new Dictionary<string, Dictionary<string, string>>();
        }

        internal static void Update(string file, string container, Action<Dictionary<string, string>> change)
        {
            lock (gate)
            {
                var all = Load(file);
                if (!all.TryGetValue(container, out var values)) all[container] = values = new Dictionary<string, string>();
                change(values);
                File.WriteAllText(Platform.PathOf(file), JsonConvert.SerializeObject(all));
            }
        }

        internal static string Read(string file, string key, string defaultValue)
        {
            lock (gate)
                return Load(file).TryGetValue(DefaultContainer, out var values) && values.TryGetValue(key, out var value) ? value : defaultValue;
        }

        public static string Get(string key, string defaultValue) => Read("preferences.json", key, defaultValue);
        public static void Set(string key, string value) => Update("preferences.json", DefaultContainer, v => v[key] = value);
        public static void Remove(string key) => Update("preferences.json", DefaultContainer, v => v.Remove(key));
        /// <summary>Clears the container of that name, not a key.</summary>
        public static void Clear(string sharedName) => Update("preferences.json", sharedName, v => v.Clear());
    }

    public static class SecureStorage
    {
        public static Task<string> GetAsync(string key) => Task.FromResult(Preferences.Read("securestorage.json", key, null));
        public static Task SetAsync(string key, string value)
        {
            Preferences.Update("securestorage.json", "", v => v[key] = value);
            return Task.CompletedTask;
        }
    }

    public static class FileSystem
    {
        public static string CacheDirectory => Directory.CreateDirectory(Platform.PathOf("cache")).FullName;
        public static string AppDataDirectory => Directory.CreateDirectory(Platform.PathOf("files")).FullName;
    }

    public enum PermissionStatus { Unknown, Denied, Disabled, Granted, Restricted }

    public static class Permissions
    {
        public abstract class BasePermission { }
        public class Camera : BasePermission { }
        public class Sms : BasePermission { }
        /// <summary>
        /// Both always give Granted without asking anyone, whereas Essentials checks with the
        /// operating system and may prompt the user.
        /// </summary>
        public static Task<PermissionStatus> CheckStatusAsync<T>() where T : BasePermission, new() => Task.FromResult(PermissionStatus.Granted);
        public static Task<PermissionStatus> RequestAsync<T>() where T : BasePermission, new() => Task.FromResult(PermissionStatus.Granted);
    }

    public class MediaPickerOptions
    {
        public string Title { get; set; }
    }

    public class FileResult
    {
        public FileResult(string fullPath) { FullPath = fullPath; FileName = Path.GetFileName(fullPath); }
        public string FullPath { get; }
        public string FileName { get; set; }
        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }

    /// <summary>The camera: the person at the phone names the image file it "takes".</summary>
    public static class MediaPicker
    {
        public static async Task<FileResult> CapturePhotoAsync(MediaPickerOptions options = null)
        {
            var path = await Platform.Ask("photo");
            return string.IsNullOrWhiteSpace(path) ? null : new FileResult(Path.GetFullPath(path.Trim()));
        }
    }

    public enum BrowserLaunchMode { SystemPreferred, External }

    public static class Browser
    {
        /// <summary>
        /// No browser opens: the URI only goes to Tell, and the task completes at once.
        /// </summary>
        public static Task OpenAsync(Uri uri, BrowserLaunchMode launchMode)
        {
            Platform.Tell("[browser] " + uri);
            return Task.CompletedTask;
        }
    }
}
