/*
 * Asks the backend which URL of a given type to use for the current environment. Also checks
 * whether the server reports a newer app version than the installed one. Errors come back as an
 * empty string or false.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using bridaNia.Api.Models;
using bridaNia.Services;
using Newtonsoft.Json;
using Refit;
using Xamarin.Essentials;

namespace bridaNia.Helpers
{
	public static class SystemMethods
    {
        /// <summary>
        /// Always returns false.
        /// </summary>
        public static async Task<bool> CheckApiUpdatePeriod()
        {
            return false;
        }

        public static async Task<string> FetchSystemUrlAsync(string type)
        {
            return await FetchUrlFromDatabaseAsync(type);
        }

        static async Task<string> FetchUrlFromDatabaseAsync(string type)
        {
            try
            {
                // Env.live is used only when ApiUrl contains "prod", ignoring case. Otherwise
                // Env.demo is used.
                Env store = Env.live;
                if (!Constants.ApiUrl.ToLower().Contains("prod")) // is UAT or Dev
                {
                    store = Env.demo;
                }
                var Api = RestService.For<IRefitApi>(Constants.ApiUrl);
                return await Api.FetchUrl(store, type);
            }
            catch (Exception)
            {
                return "";
            }
        }

        public static async Task<bool> CheckIfNewVersionOfAppAvailableAsync()
        {
            try
            {
                var version = await ApiService.FetchLatestAppVersionFromDB();
                // Commas become dots, so "1,5" parses as 1.5. A version that fails to parse leaves
                // cur at 0, so any server version above 0 reports an update. Versions compare as
                // numbers: "1.10" becomes 1.1, which is below a server value of 1.2.
                var CurrentAppVersion = Xamarin.Essentials.VersionTracking.CurrentVersion.Replace(',', '.');
                double cur = 0;
                double.TryParse(CurrentAppVersion, NumberStyles.Any, CultureInfo.InvariantCulture, out cur);
                if (version > cur)
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex, "CheckIfNewVersionOfAppAvailableAsync()");
                return false;
            }
        }
    }
}
