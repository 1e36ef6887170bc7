/*
 * Reads the access and refresh tokens kept in device secure storage, either raw or with the access
 * token formatted as a Bearer header value.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace bridaNia.Helpers
{
    public static class AuthHelper
    {
        public static async Task<string> GetAuthTokenHeader()
        {
            // When no access token is stored, the lookup yields null and the result is just
            // "Bearer ".
            return "Bearer " + await SecureStorage.GetAsync("accessToken");
        }

        public static async Task<string> GetAuthToken()
        {
            return await SecureStorage.GetAsync("accessToken");
        }
        public static async Task<string> GetRefreshToken()
        {
            return await SecureStorage.GetAsync("refreshToken");
        }
    }
}
