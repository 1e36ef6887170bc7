/*
 * Requests and clears an OTQR for a given urid through the Refit API client, authorizing each call
 * with the stored access token.
 */
using bridaNia.Helpers;
using Refit;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace bridaNia.Services

{
    public class TestService

    {        
        public async Task<String> RequestOTQR(string urid)
        {
            var request = RestService.For<IRefitApi>(Constants.ApiUrl);
            // The Bearer header is read from secure storage on every call.
            return await request.RequestOTQR(urid, await AuthHelper.GetAuthTokenHeader());
        }

        public async Task<Boolean> ClearOTQR(string urid)
        {
            var request = RestService.For<IRefitApi>(Constants.ApiUrl);
            return await request.ClearOTQR(urid, await AuthHelper.GetAuthTokenHeader());
        }
    }
}
