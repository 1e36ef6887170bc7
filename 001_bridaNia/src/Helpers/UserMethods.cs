/*
 * Reads and writes the signed-in user, held as JSON under the "CurrentUser" preference. Avatar,
 * push-token and app-version changes go through a read-modify-write of that one value. Updates can
 * come from the backend through ApiService. Mobile verification codes are also generated here and
 * sent by SMS, with repeat requests throttled through static fields shared across calls.
 */
using System;
using System.Threading.Tasks;
using bridaNia.Api.Models;
using bridaNia.Services;
using Newtonsoft.Json;
using Refit;
using Xamarin.Essentials;

namespace bridaNia.Helpers
{
    public static class UserMethods
    {

        /// <summary>
        /// Returns true only when a push token is known, differs from the stored user's token, and
        /// ApiService accepts the update. The stored user is not rewritten here. A missing stored
        /// user throws, and the catch returns false.
        /// </summary>
        public static async Task<bool> UpdateUserPushTokenIfRequired()
        {
            try
            {
                if (StaticData.pushToken == "")
                {
                    return false;
                }
                string currentToken = JsonConvert.DeserializeObject<User>(Preferences.Get("CurrentUser", "")).PushToken;
                string userUUID = JsonConvert.DeserializeObject<User>(Preferences.Get("CurrentUser", "")).UUID;
                if (currentToken != StaticData.pushToken && await ApiService.UpdatePushToken(userUUID, StaticData.pushToken))
                {
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool SetUserAvatar(string avatar)
        {
            Console.WriteLine("SetUserAvatar() :" + avatar);
            var user = GetCurrentUser();
            user.Avatar = avatar;
            SetCurrentUser(user);
            return true;
        }

        /// <summary>
        /// Updates every sub-profile with the given UUID. If none matches, the user is still saved
        /// unchanged and true is returned.
        /// </summary>
        public static bool SetSubUserAvatar(string avatar, string uuid)
        {
            Console.WriteLine("SetSubUserAvatar() :" + avatar);
            var user = GetCurrentUser();
            foreach (var sub in user.SubProfiles)
            {
                if (sub.UUID == uuid)
                {
                    sub.Avatar = avatar;
                }
            }
            SetCurrentUser(user);
            return true;
        }

        public static async Task<bool> SetUserAvatarAsync(string avatar)
        {
            Console.WriteLine("SetUserAvatarAsync() :" + avatar);
            var user = await GetCurrentUserAsync();
            user.Avatar = avatar;
            await SetCurrentUserAsync(user);
            return true;
        }

        /// <summary>
        /// An empty uuid or the main user's UUID selects the main avatar, and a matching
        /// sub-profile UUID selects that sub-profile's avatar. An empty avatar string is reported
        /// as "defaultavatar.png", but that value is not saved. An unknown UUID also gives the
        /// default.
        /// </summary>
        public static string GetUserAvatar(string uuid = "")
        {
            var user = GetCurrentUser();
            if (user.UUID == uuid || uuid == "")
            {
                if (user.Avatar == "")
                {
                    user.Avatar = "defaultavatar.png";
                }
                return user.Avatar;
            }
            else
            {
                foreach (var sub in user.SubProfiles)
                {
                    if (sub.UUID == uuid)
                    {
                        if (sub.Avatar == "")
                        {
                            sub.Avatar = "defaultavatar.png";
                        }
                        return sub.Avatar;
                    }
                }
            }
            return "defaultavatar.png";
        }

        /// <summary>
        /// Same lookup as GetUserAvatar, reading the user through GetCurrentUserAsync.
        /// </summary>
        public static async Task<string> GetUserAvatarAsync(string uuid = "")
        {
            var user = await GetCurrentUserAsync();
            if (user.UUID == uuid || uuid == "")
            {
                if(user.Avatar == "")
                {
                    user.Avatar = "defaultavatar.png";
                }
                return user.Avatar;
            }
            else
            {
                foreach (var sub in user.SubProfiles)
                {
                    if (sub.UUID == uuid)
                    {
                        if (sub.Avatar == "")
                        {
                            sub.Avatar = "defaultavatar.png";
                        }
                        return sub.Avatar;
                    }
                }
            }
            return "defaultavatar.png";
        }

        public static async Task<string> GetUserUUIDAsync()
        {
            return (await GetCurrentUserAsync()).UUID;
        }

        public static string GetUserUUID()
        {
            return GetCurrentUser().UUID;
        }

        /// <summary>
        /// A missing key falls back to a serialized new User, so a user that was never stored gives
        /// a fresh User rather than null.
        /// </summary>
        public static async Task<User> GetCurrentUserAsync()
        {
            var jstring = Preferences.Get("CurrentUser", JsonConvert.SerializeObject(new User()));
            return JsonConvert.DeserializeObject<User>(jstring);
        }

        public static User GetCurrentUser()
        {
            var jstring = Preferences.Get("CurrentUser", JsonConvert.SerializeObject(new User()));
            return JsonConvert.DeserializeObject<User>(jstring);
        }

        public static bool SetCurrentUser(User user)
        {
            Preferences.Set("CurrentUser", JsonConvert.SerializeObject(user));
            return true;
        }

        public static async Task<bool> SetCurrentUserAsync(User user)
        {
            Preferences.Set("CurrentUser", JsonConvert.SerializeObject(user));
            return true;
        }

        /// <summary>
        /// Reports the installed version together with the stored user's UUID. Any exception gives
        /// false.
        /// </summary>
        public static async Task<bool> UpdateAppVersionAsync()
        {
            try
            {
                DtoAppVersionUpdate packet = new DtoAppVersionUpdate();
                packet.UUID = await UserMethods.GetUserUUIDAsync();
                packet.AppVersion = VersionTracking.CurrentVersion;
                return await ApiService.UpdateAppVersionInDB(packet);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// On success the backend user replaces the stored one and sets Constants.Region. If the
        /// server's app version differs from the installed one, the server is updated. A null user
        /// means the request failed, and local data is left unchanged.
        /// </summary>
        public static async Task<bool> UpdateUserFromBackend(string uuid)
        {
            try
            {
                await Task.Delay(50);
                var user = await ApiService.GetUser(uuid);
                if (user == null)
                {
                    // error connecting, don't update back preferences etc
                    return false;
                }
                Constants.Region = user.Region;
                Preferences.Set("CurrentUser", JsonConvert.SerializeObject(user));
                if (user.AppVersion != VersionTracking.CurrentVersion)
                {
                    // sync up the app version with what server has
                    await UpdateAppVersionAsync();
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex, "UpdateUserFromBacked()");
                return false;
            }
        }

        public static async Task<string> RequestMobile2FAAsync(string number)
        {
            Logger.Information("RequestMobile2FAAsync:" + number);
            // The flag is set before the throttle check, so it is set even when no SMS is sent.
            Preferences.Set("AwaitingSMS", "1");
            DateTime utcnow = DateTime.UtcNow;
            // A request within 5 seconds of the last send returns the previous code without
            // sending again. For example, a call at t+3s after a send at t returns the same code.
            if (_dateMobileLastSentUtc > utcnow.AddSeconds(-5))
            {
                // send same thing again, ignore = cost
                Logger.Information("RequestMobile2FAAsync - repeat(ignoring): " + number);
                return _lastMobileVerificationCode;
            }
            _dateMobileLastSentUtc = DateTime.UtcNow;
            // Generates a 4-digit code that, through Utils.RandomDigits, never starts or ends with
            // 0. The time, code and number are recorded before the send, so the throttle applies
            // even if sending throws.
            var code = Utils.RandomDigits(4);
            _lastMobileVerificationCode = code;
            var Api = RestService.For<IRefitApi>(Constants.ApiUrl);

            _lastMobileVerificationCode = code;
            _dateMobileLastSentUtc = DateTime.UtcNow;
            _mobileNumber = number;
            await Api.RequestSmsSend(number, code, await AuthHelper.GetAuthTokenHeader());
            return code;
        }

        public static string _mobileNumber = "";
        public static string _lastMobileVerificationCode = "";
        /// <summary>
        /// Starts a day in the past so the first request always sends.
        /// </summary>
        public static DateTime _dateMobileLastSentUtc = DateTime.UtcNow.AddDays(-1);
    }
}
