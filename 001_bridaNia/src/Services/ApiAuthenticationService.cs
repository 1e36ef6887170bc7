/*
 * Refreshes the stored access and refresh tokens through the backend. A static busy flag makes
 * overlapping callers back off instead of sending a second request. The current tokens and user
 * UUID are read through AuthHelper and UserMethods and sent to RefreshAuth. On an OK response, the
 * new pair is written to SecureStorage under "accessToken" and "refreshToken". The flag is set
 * before the request and cleared on every exit from the try block, including exceptions.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using bridaNia.Api.Models;
using bridaNia.Helpers;
using bridaNia.Models.Auth;
using Newtonsoft.Json;
using Refit;
using Xamarin.Essentials;

namespace bridaNia.Services
{
    public static class ApiAuthenticationService
    {
        /// <summary>
        /// This flag is public and static, so all callers share it; it is true only while a refresh
        /// request is in flight.
        /// </summary>
        public static bool _BusyRefreshingTokens = false;

        public static async Task<bool> RefreshAuthenticationTokens()
        {
            
            IRefitApi Api = RestService.For<IRefitApi>(Constants.ApiUrl);

            // A second caller does not wait for the running refresh to finish. It pauses 300 ms
            // and returns false, which looks the same as a failed refresh.
            if (_BusyRefreshingTokens == true)
            {
                Logger.DebugMsg("ApiAuthenticationService.RefreshAuthenticationTokens() - Already busy refreshing");
                await Task.Delay(300);
                return false;
            }
            Logger.DebugMsg("ApiAuthenticationService.RefreshAuthenticationTokens() - Initiating refresh");

            try
            {
                // The flag is set inside the try so that the catch can clear it if reading the
                // tokens or the request throws.
                _BusyRefreshingTokens = true;

                string accessToken = await bridaNia.Helpers.AuthHelper.GetAuthToken();
                string refreshToken = await bridaNia.Helpers.AuthHelper.GetRefreshToken();
                string uuid = await Helpers.UserMethods.GetUserUUIDAsync();

                AuthToken oldTokens = new AuthToken()
                {
                    AccessToken = accessToken,
                    RefreshToken = refreshToken,
                    UUID = uuid
                };
                Logger.DebugMsg("Requesting Refreshed Tokens for:" + uuid);
                var apiResponse = await Api.RefreshAuth(oldTokens);
                Logger.DebugMsg($"Requesting Refreshed Token Response:{apiResponse.StatusCode} ");

                // The status decides the outcome. Only OK stores new tokens; RequestTimeout waits
                // 200 ms and falls through to false, as does any other status.
                switch (apiResponse.StatusCode)
                {
                    case HttpStatusCode.OK:
                        //Update Secure Storage
                        await SecureStorage.SetAsync("accessToken", apiResponse.Content.AccessToken);
                        // The access token is saved first. If this second write throws, the catch
                        // returns false even though the new access token is already stored.
                        await SecureStorage.SetAsync("refreshToken", apiResponse.Content.RefreshToken);
                        Console.WriteLine("Refreshing Tokens: API Response OK");
                        Logger.DebugMsg("ApiService.Refreshing Tokens Response OK");
                        _BusyRefreshingTokens = false;
                        return true;

                    case HttpStatusCode.RequestTimeout:
                        Logger.DebugMsg("ApiService.Refreshing Tokens Timeout");
                        await Task.Delay(200);
                        _BusyRefreshingTokens = false;
                        break;
                }

                _BusyRefreshingTokens = false;
                return false;
            }
            catch (Exception )
            {
                // Any exception from the token reads, the request or the storage writes ends here
                // as false, with the flag cleared.
                _BusyRefreshingTokens = false;
                return false;
            }

        }
    }

}
