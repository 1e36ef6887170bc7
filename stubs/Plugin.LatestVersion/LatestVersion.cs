// Stand-in for Plugin.LatestVersion (not served): there is no app store here, so the installed version is the latest.
using System.Threading.Tasks;
using Phone = Xamarin.Essentials.Platform;

namespace Plugin.LatestVersion
{
    public static class CrossLatestVersion
    {
        public static StoreVersion Current { get; } = new StoreVersion();
    }

    public class StoreVersion
    {
        public Task<bool> IsUsingLatestVersion() => Task.FromResult(true);

        public Task OpenAppInStore()
        {
            Phone.Tell("[store] app page opened (" + Phone.Kind + ")");
            return Task.CompletedTask;
        }
    }
}
