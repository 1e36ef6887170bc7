/*
 * Fetches appointment records from the backend API and can cache one on the device. Each API
 * method gets an auth header from AuthHelper, builds a Refit client for Constants.ApiUrl and
 * passes the header with its request. The cache is a JSON string under the "lastAcuityAppointment"
 * key in SecureStorage. It is written only by the ravenID lookup when asked, and read back by
 * GetLastAcuityAppointmentFromSecureStorageAsync.
 */
using System;
using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using bridaNia.Api.Models;
using bridaNia.Helpers;
using Newtonsoft.Json;
using Refit;
using Xamarin.Essentials;

namespace bridaNia.Services
{
    public class AcuityService
    {
        public async Task<AcuityAppointment> GetAcuityAppointmentViaRavenIDAsync(string ravenID, bool setInSecureStorage)
        {
            var AuthHeader = await AuthHelper.GetAuthTokenHeader();
            // A new Refit client is built on each call, and none is kept between calls.
            IRefitApi Api = RestService.For<IRefitApi>(Constants.ApiUrl);
            AcuityAppointment appt = await Api.GetAppointmentFromBackend(ravenID, AuthHeader);

            var json = JsonConvert.SerializeObject(appt);

            // When the flag is true, the fetched appointment overwrites whatever was cached
            // before, so the storage reader returns this one next.
            if (setInSecureStorage == true)
            {
                await SecureStorage.SetAsync("lastAcuityAppointment", JsonConvert.SerializeObject(appt));
            }

            return appt;
        }
        
        public async Task<AcuityAppointment> GetNextAcuityAppointmentForUUIDAsync(string uuid)
        {
            var AuthHeader = await AuthHelper.GetAuthTokenHeader();
            IRefitApi Api = RestService.For<IRefitApi>(Constants.ApiUrl);
            var appt = await Api.GetNextAppointmentForUUID(uuid, AuthHeader);

            if (appt == null)
            {
                return null;
            }
            return appt;
        }

        public async Task<List<AcuityAppointment>> GetAllAcuityAppointmentsForUUIDAsync(string uuid)
        {
            var AuthHeader = await AuthHelper.GetAuthTokenHeader();
            IRefitApi Api = RestService.For<IRefitApi>(Constants.ApiUrl);
            var appts = await Api.GetAllAppointmentsForUUID(uuid, AuthHeader);

            if (appts == null)
            {
                return null;
            }
            return appts;
        }

        public async Task<AcuityAppointment> GetLastAcuityAppointmentFromSecureStorageAsync()
        {
            // A missing key comes back as null, and the method returns null to mean nothing has
            // been cached yet.
            string res = await SecureStorage.GetAsync("lastAcuityAppointment");

            if (res == null)
            {
                return null;
            }
            
            return JsonConvert.DeserializeObject<AcuityAppointment>(res);
        }
    }
}
