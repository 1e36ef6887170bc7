/*
 * Keeps the in-progress self test and its test location as JSON strings in Xamarin.Essentials
 * Preferences, and sends the test to the backend through Refit and ApiService. The test is stored
 * under "CurrentSelfTest" and the location under "SelfTestLocation": callers write with the Store
 * methods and read back with the Fetch methods. SubmitCurrentTestAsync reads the stored test,
 * submits it, and on success blanks the barcode, photo path, reference and location-code
 * preferences so the next test starts empty. Failures are caught and returned as "error", null or
 * false rather than thrown.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using bridaNia.Api.Models;
using bridaNia.Services;
using Newtonsoft.Json;
using Refit;
using Xamarin.Essentials;

namespace bridaNia.Helpers
{
    public static class SelfTestMethods
    {
        /// <summary>
        /// Looks up a test location by code through ApiService. A null reply or any exception gives
        /// a TestLocation whose LocationCode is "error", so callers must check that field rather
        /// than catch.
        /// </summary>
        public static async Task<TestLocation> GetTestLocationDetailAsync(string code) {
            try {
                var Api = RestService.For<IRefitApi>(Constants.ApiUrl);
                var result = await ApiService.GetTestLocation(code);
                if (result == null) {
                    return new TestLocation { LocationCode = "error" };
                }
                return result;
            } catch (Exception) {
                return new TestLocation {
                    LocationCode = "error"
                };
            }
        }

        /// <summary>
        /// Returns "ok" or "error" and never throws. Outside production with
        /// Constants.UAT_FakeImport set, it only logs the stored test and clears the preferences,
        /// so no request is sent.
        /// </summary>
        public static async Task<string> SubmitCurrentTestAsync() {
            try {
                var Api = RestService.For<IRefitApi>(Constants.ApiUrl);

                // Any ApiUrl without "prod", compared case-insensitively, counts as
                // non-production.
                if (!Constants.ApiUrl.ToLower().Contains("prod")) { // is UAT or Dev
                    if (Constants.UAT_FakeImport) {

                        var selfTest = await FetchSelftestFromPreferencesAsync();
                        Logger.DebugMsg("Submitting Test Import Data:");
                        Logger.DebugMsg(JsonConvert.SerializeObject(selfTest));

                        Preferences.Remove("LastSelfTest");
                        Preferences.Set("ScannedBarcode", "");
                        Preferences.Set("SupportBarcode", "");
                        Preferences.Set("SelfTestResultsPhotoPath", "");
                        Preferences.Set("SelfTestControlPhotoPath", "");
                        Preferences.Set("TwelveDigitReference", "");
                        Preferences.Set("LocationCode", "");
                        return "ok";
                    }
                }

                var testImport = await FetchSelftestFromPreferencesAsync();
                // The stored test is sent with the auth header from AuthHelper. It is null when
                // nothing is stored.
                var result = await Api.SubmitTest(testImport, await AuthHelper.GetAuthTokenHeader());

                Logger.DebugMsg("Submitting Test Import:" + JsonConvert.SerializeObject(testImport));
                // Preferences are cleared only after a success status, so a failed submit leaves
                // the stored data for another attempt.
                if (result.IsSuccessStatusCode) {
                    Preferences.Remove("LastSelfTest");
                    Preferences.Set("ScannedBarcode", "");
                    Preferences.Set("SupportBarcode", "");
                    Preferences.Set("SelfTestResultsPhotoPath", "");
                    Preferences.Set("SelfTestControlPhotoPath", "");
                    Preferences.Set("TwelveDigitReference", "");
                    Preferences.Set("LocationCode", "");
                    return "ok";
                } else {
                    Logger.Information("ERROR during SubmitCurrentTestAsync(" + testImport?.UUID + ")");
                    return "error";
                }

            } catch (Exception ex) {
                // The test is read again only to put its UUID, or nothing if none is stored, into
                // the exception log.
                var selfTest = await FetchSelftestFromPreferencesAsync();
                Logger.Exception(ex, "SubmitCurrentTestAsync(" + selfTest?.UUID + ")");
                return "error";
            }
        }

        /// <summary>
        /// Returns null both when nothing is stored and when the JSON cannot be parsed.
        /// </summary>
        public static async Task<SelfTest> FetchSelftestFromPreferencesAsync() {
            try {
                var jstring = Preferences.Get("CurrentSelfTest", "");
                if (jstring == "") {
                    return null;
                }
                return JsonConvert.DeserializeObject<SelfTest>(jstring);
            } catch (Exception) {
                return null;
            }
        }

        /// <summary>
        /// Unlike the async version, an empty preference gives a new SelfTest. A parse failure
        /// still gives null.
        /// </summary>
        public static SelfTest FetchSelftestFromPreferences() {
            try {
                var jstring = Preferences.Get("CurrentSelfTest", "");
                if (jstring == "") {
                    return new SelfTest();
                }
                return JsonConvert.DeserializeObject<SelfTest>(jstring);
            } catch (Exception) {
                return null;
            }
        }

        public static bool StoreSelftestInPreferences(SelfTest selfTest) {
            try {
                Preferences.Set("CurrentSelfTest", JsonConvert.SerializeObject(selfTest));
                return true;
            } catch (Exception) {
                return false;
            }
        }

        /// <summary>
        /// Has no await, so it runs synchronously like StoreSelftestInPreferences. False means
        /// serialization or storage threw.
        /// </summary>
        public static async Task<bool> StoreSelftestInPreferencesAsync(SelfTest selfTest) {
            try {
                Preferences.Set("CurrentSelfTest", JsonConvert.SerializeObject(selfTest));
                return true;
            } catch (Exception) {
                return false;
            }
        }

        /// <summary>
        /// An empty preference gives a new TestLocation and unreadable JSON gives null, so callers
        /// can tell the two apart.
        /// </summary>
        public static async Task<TestLocation> FetchLocationFromPreferencesAsync() {
            try {
                var jstring = Preferences.Get("SelfTestLocation", "");
                if (jstring == "") {
                    return new TestLocation();
                }
                return JsonConvert.DeserializeObject<TestLocation>(jstring);
            } catch (Exception) {
                return null;
            }
        }


        public static async Task<bool> StoreLocationInPreferencesAsync(TestLocation location) {
            try {
                Preferences.Set("SelfTestLocation", JsonConvert.SerializeObject(location));
                return true;
            } catch (Exception) {
                return false;
            }
        }
    }
}
