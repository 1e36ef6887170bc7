// Stand-in for Syncfusion's license registration (not served): there is no licence server here, so every key is refused and the stand-in controls run unlicensed, saying so once.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        public static void RegisterLicense(string licenseKey)
        {
            Xamarin.Essentials.Platform.Tell("[licence] Syncfusion key refused: no key is valid here");
        }
    }
}
