/*
 * Wraps each backend call made through a Refit-generated client in the same retry loop and turns
 * HTTP outcomes into plain return values for the rest of the app. Each public method builds a
 * client for Constants.ApiUrl. Where the endpoint takes an auth header, it awaits a fresh one from
 * AuthHelper on each attempt, then switches on the response status: OK returns the deserialised
 * content, RequestTimeout waits and tries again, and Unauthorized asks ApiAuthenticationService to
 * refresh the tokens before trying again. An exception inside the loop ends the call at once with
 * a method-specific fallback (null, false, -1, an empty list or string, or a result object marked
 * unsuccessful), and the same fallback is returned once the attempt budget is spent. Status codes
 * are not passed on, so callers get either the content or the fallback and must test for it.
 */
using Refit;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using bridaNia.Helpers;
using bridaNia.Api.Models;
using Newtonsoft.Json;
using System.Net;

namespace bridaNia.Services
{
    /// <summary>
    /// Holds no state besides the three constants, so concurrent calls share nothing here. If two
    /// calls both get Unauthorized at the same time, each one calls RefreshAuthenticationTokens on
    /// its own.
    /// </summary>
    public static class ApiService
    {
        /// <summary>
        /// Counts attempts, not retries. tryCount is raised before each request and the loop runs
        /// while it is below 20, so a method sends at most 20 requests, the first one included.
        /// </summary>
        const int max_retries = 20;
        /// <summary>
        /// Milliseconds to wait after a RequestTimeout response, and only then. Twenty timeouts in
        /// a row add 20 × 500 = 10,000 ms of waiting on top of the request times, because the delay
        /// also runs after the last attempt before the loop ends.
        /// </summary>
        const int delay_on_fail = 500;
        /// <summary>
        /// Milliseconds to wait after RefreshAuthenticationTokens has returned and before the next
        /// attempt, which awaits the auth header again. A server that keeps answering Unauthorized
        /// causes twenty refreshes and 10,000 ms of these waits before the fallback.
        /// </summary>
        const int delay_on_token_refresh = 500;
        
        // FETCHES A SINGLE USER VIA UUID FROM DB
        public static async Task<bridaNia.Api.Models.User> GetUser(string uuid)
        {
            // The uuid is logged and sent as given; nothing in this method checks it for null or
            // empty.
            Logger.DebugMsg("ApiService.GetUser():" + uuid);
            // A new Refit client is built on every call rather than kept in a field. This call
            // sits outside the try, so an exception from it would reach the caller instead of
            // becoming the fallback. All attempts in the loop below reuse this one instance.
            var Api = RestService.For<IRefitApi>(Constants.ApiUrl);
            int tryCount = 0;

            // The loop has three ways out: a return from the switch, a return from the catch, or
            // twenty attempts used up.
            while (tryCount < max_retries)
            {
                // The try sits inside the loop, so an exception from the header lookup, the
                // request, the token refresh or a delay skips all remaining attempts and returns
                // the fallback straight away. Only status codes lead to another attempt;
                // exceptions never do.
                try
                {
                    tryCount++;
                    // GetAuthTokenHeader is awaited anew on each attempt. After an Unauthorized
                    // branch has refreshed the tokens, the next attempt therefore asks for the
                    // header again instead of resending the one used before.
                    var apiResponse = await Api.GetUserFromBackend(uuid, await AuthHelper.GetAuthTokenHeader());
                    Logger.DebugMsg("ApiService.GetUser().Response StatusCode:" + apiResponse.StatusCode);
                    // Only three statuses have cases here. Any other status, such as 404 or 500,
                    // leaves the switch without returning, and the while loop sends the same
                    // request again at once with no delay, until twenty attempts are used and null
                    // is returned.
                    switch (apiResponse.StatusCode)
                    {
                        case System.Net.HttpStatusCode.OK:
                            Logger.DebugMsg("ApiService.GetUser() Response OK");
                            // Content is returned as Refit deserialised it. If it is itself null,
                            // the caller cannot tell it from the failure nulls below.
                            return apiResponse.Content;
                        case System.Net.HttpStatusCode.RequestTimeout:
                            // The attempt number goes both to the console and to the debug log.
                            // For example, the third timeout writes 3 before the 500 ms wait.
                            Console.WriteLine("Api.GetUser() Timeout:" + tryCount.ToString());
                            Logger.DebugMsg("ApiService.GetUser() Timeout:" + tryCount.ToString());
                            await Task.Delay(delay_on_fail);
                            continue;
                        case System.Net.HttpStatusCode.Unauthorized:
                            Logger.DebugMsg("ApiService.GetUser() Refresh Tokens Required");
                            // The refresh is awaited before the wait and the next attempt, so the
                            // header lookup on the next pass happens only after the refresh has
                            // finished.
                            await ApiAuthenticationService.RefreshAuthenticationTokens();
                            await Task.Delay(delay_on_token_refresh);
                            continue;
                    }
                }
                catch (Exception ex)
                {
                    // The first exception returns null, and nothing is retried after it.
                    return null;
                }
            }
            // Reached when all twenty attempts ended in timeouts, Unauthorized replies or statuses
            // without a case. With twenty timeouts, about ten seconds of delays pass before this
            // line.
            return null;
        }

        /// <summary>
        /// Sends the uuid and push token with an auth header and returns the bool from the OK body.
        /// False covers a server answer of false, an exception, and twenty attempts without OK, and
        /// the caller cannot tell which of these happened.
        /// </summary>
        public static async Task<bool> UpdatePushToken(string uuid, string token)
        {
            Logger.DebugMsg("ApiService.UpdatePushToken():" + uuid);
            var Api = RestService.For<IRefitApi>(Constants.ApiUrl);
            int tryCount = 0;

            while (tryCount < max_retries)
            {
                try
                {
                    tryCount++;
                    // The header is awaited while the argument list is built, so a failure to get
                    // it throws inside the try and becomes false.
                    var apiResponse = await Api.User_UpdatePushToken(uuid, token,await AuthHelper.GetAuthTokenHeader());
                    switch (apiResponse.StatusCode)
                    {
                        case System.Net.HttpStatusCode.OK:
                            return apiResponse.Content;
                        case System.Net.HttpStatusCode.RequestTimeout:
                            await Task.Delay(delay_on_fail);
                            continue;
                        case System.Net.HttpStatusCode.Unauthorized:
                            await ApiAuthenticationService.RefreshAuthenticationTokens();
                            await Task.Delay(delay_on_token_refresh);
                            continue;
                    }
                }
                catch (Exception ex)
                {
                    // An exception here skips all remaining attempts, so a single failed send of
                    // the token ends in false.
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the user's test results from an OK reply. On an exception or after twenty
        /// attempts it returns a new empty list, so callers can iterate without a null check but
        /// cannot tell "no tests" from "request failed".
        /// </summary>
        public static async Task<List<TestResult>> GetTestsForUserFromDatabaseViaUUID(string uuid)
        {
            Logger.DebugMsg("ApiService.GetTestsForUserFromDatabaseViaUUID():" + uuid);
            var Api = RestService.For<IRefitApi>(Constants.ApiUrl);
            int tryCount = 0;

            while (tryCount < max_retries)
            {
                try
                {
                    tryCount++;
                    // Statuses without a case, such as 500, resend this request immediately and
                    // count against the twenty attempts.
                    var apiResponse = await Api.GetTestsViaUUID(uuid,await AuthHelper.GetAuthTokenHeader());
                    switch (apiResponse.StatusCode)
                    {
                        case System.Net.HttpStatusCode.OK:
                            return apiResponse.Content;
                        case System.Net.HttpStatusCode.RequestTimeout:
                            await Task.Delay(delay_on_fail);
                            continue;
                        case System.Net.HttpStatusCode.Unauthorized:
                            await ApiAuthenticationService.RefreshAuthenticationTokens();
                            await Task.Delay(delay_on_token_refresh);
                            continue;
                    }
                }
                catch (Exception ex)
                {
                    // A fresh list is created for each failure, so a caller that adds to it does
                    // not affect later calls.
                    return new List<TestResult>();
                }
            }
            return new List<TestResult>();
        }

        /// <summary>
        /// Reads the latest app version as a double. -1 stands for failure, whether from an
        /// exception or from twenty attempts without OK.
        /// </summary>
        public static async Task<double> FetchLatestAppVersionFromDB()
        {
            Logger.DebugMsg("ApiService.FetchLatestAppVersionFromDB()");
            var Api = RestService.For<IRefitApi>(Constants.ApiUrl);
            int tryCount = 0;

            while (tryCount < max_retries)
            {
                try
                {
                    tryCount++;
                    // No auth header is sent on this request. An Unauthorized reply still goes
                    // through the refresh branch, and the next attempt is the same header-less
                    // call.
                    var apiResponse = await Api.FetchLatestAppVersion();
                    switch (apiResponse.StatusCode)
                    {
                        case System.Net.HttpStatusCode.OK:
                            return apiResponse.Content;
                        case System.Net.HttpStatusCode.RequestTimeout:
                            await Task.Delay(delay_on_fail);
                            continue;
                        case System.Net.HttpStatusCode.Unauthorized:
                            await ApiAuthenticationService.RefreshAuthenticationTokens();
                            await Task.Delay(delay_on_token_refresh);
                            continue;
                    }
                }
                catch (Exception ex)
                {
                    // The -1 is the only failure value, so a caller comparing versions has to test
                    // for it before comparing.
                    return -1;
                }
            }
            return -1;
        }

        /// <summary>
        /// Sends the DTO without an auth header and returns the bool from an OK reply, or false
        /// otherwise. As with FetchLatestAppVersionFromDB, an Unauthorized reply refreshes the
        /// tokens and resends the same header-less request.
        /// </summary>
        public static async Task<bool> UpdateAppVersionInDB(DtoAppVersionUpdate dtoUpdate)
        {
            Logger.DebugMsg("ApiService.UpdateAppVersionInDB()");
            var Api = RestService.For<IRefitApi>(Constants.ApiUrl);
            int tryCount = 0;

            while (tryCount < max_retries)
            {
                try
                {
                    tryCount++;
                    // The same dtoUpdate instance is sent on each attempt.
                    var apiResponse = await Api.UpdateAppVersion(dtoUpdate);
                    switch (apiResponse.StatusCode)
                    {
                        case System.Net.HttpStatusCode.OK:
                            return apiResponse.Content;
                        case System.Net.HttpStatusCode.RequestTimeout:
                            await Task.Delay(delay_on_fail);
                            continue;
                        case System.Net.HttpStatusCode.Unauthorized:
                            await ApiAuthenticationService.RefreshAuthenticationTokens();
                            await Task.Delay(delay_on_token_refresh);
                            continue;
                    }
                }
                catch (Exception ex)
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Has two failure values. BadRequest returns a TestLocation whose LocationCode is "error";
        /// exceptions and exhausted attempts return null. A caller that checks only for null will
        /// treat a BadRequest as a real location.
        /// </summary>
        public static async Task<TestLocation> GetTestLocation(string locationID)
        {
            Logger.DebugMsg("ApiService.GetTestLocation():" + locationID);
            var Api = RestService.For<IRefitApi>(Constants.ApiUrl);
            int tryCount = 0;

            while (tryCount < max_retries)
            {
                try
                {
                    tryCount++;
                    // The locationID is sent unchanged with an auth header; the response is logged
                    // before the status is examined.
                    var apiResponse = await Api.GetTestLocationDetail(locationID, await AuthHelper.GetAuthTokenHeader());
                    // The response content is serialised into the debug log on every attempt.
                    Logger.DebugMsg("ApiResponse:" + JsonConvert.SerializeObject(apiResponse.Content));

                    switch (apiResponse.StatusCode)
                    {
                        case System.Net.HttpStatusCode.OK:
                            return apiResponse.Content;

                        case System.Net.HttpStatusCode.BadRequest:
                            // BadRequest returns at once without another attempt, unlike the
                            // statuses that have no case and are resent.
                            return new TestLocation() { LocationCode = "error" };

                        case System.Net.HttpStatusCode.RequestTimeout:
                            await Task.Delay(delay_on_fail);
                            continue;

                        case System.Net.HttpStatusCode.Unauthorized:
                            await ApiAuthenticationService.RefreshAuthenticationTokens();
                            await Task.Delay(delay_on_token_refresh);
                            continue;
                    }
                }
                catch (Exception ex)
                {
                    // An exception, including one raised while serialising the content for the log
                    // above, ends the lookup with null.
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Sends the SubProfile with an auth header and returns the server's bool from an OK reply.
        /// Exceptions and twenty failed attempts both give false.
        /// </summary>
        public static async Task<bool> UpdateUserProfile(SubProfile profile)
        {
            Logger.DebugMsg("ApiService.UpdateUserProfile()");
            var Api = RestService.For<IRefitApi>(Constants.ApiUrl);
            int tryCount = 0;

            while (tryCount < max_retries)
            {
                try
                {
                    tryCount++;
                    // The same profile object is resent on each attempt; a timeout followed by a
                    // success means the server received it more than once.
                    var apiResponse = await Api.UpdateProfile(profile, await AuthHelper.GetAuthTokenHeader());
                    switch (apiResponse.StatusCode)
                    {
                        case System.Net.HttpStatusCode.OK:
                            return apiResponse.Content;
                        case System.Net.HttpStatusCode.RequestTimeout:
                            await Task.Delay(delay_on_fail);
                            continue;
                        case System.Net.HttpStatusCode.Unauthorized:
                            await ApiAuthenticationService.RefreshAuthenticationTokens();
                            await Task.Delay(delay_on_token_refresh);
                            continue;
                    }
                }
                catch (Exception ex)
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Sends the user with an auth header and returns the User from the OK body, which may
        /// differ from the argument. Failures return null, and the argument itself is not returned
        /// by this method.
        /// </summary>
        public static async Task<User> UpdateUser(User user)
        {
            var Api = RestService.For<IRefitApi>(Constants.ApiUrl);
            int tryCount = 0;
            while (tryCount < max_retries)
            {
                try
                {
                    tryCount++;
                    // Unlike GetUser, nothing is logged here, so retries of this call leave no
                    // trace in the debug log.
                    var apiResponse = await Api.UpdateUser(user, await AuthHelper.GetAuthTokenHeader());
                    switch (apiResponse.StatusCode)
                    {
                        case System.Net.HttpStatusCode.OK:
                            return apiResponse.Content;
                        case System.Net.HttpStatusCode.RequestTimeout:
                            await Task.Delay(delay_on_fail);
                            continue;
                        case System.Net.HttpStatusCode.Unauthorized:
                            await ApiAuthenticationService.RefreshAuthenticationTokens();
                            await Task.Delay(delay_on_token_refresh);
                            continue;
                    }
                }
                catch (Exception ex)
                {
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Registration sends no auth header. BadRequest returns null at once, the same value as an
        /// exception or exhausted attempts, so the caller gets no reason for a failed registration.
        /// </summary>
        public static async Task<User> RegisterUser(User user)
        {
            var Api = RestService.For<IRefitApi>(Constants.ApiUrl);
            int tryCount = 0;

            while (tryCount < max_retries)
            {
                try
                {
                    tryCount++;
                    // The same user object goes out on each attempt, so a timeout after the server
                    // has stored it leads to a second registration request.
                    var apiResponse = await Api.RegisterUser(user);
                    switch (apiResponse.StatusCode)
                    {
                        case System.Net.HttpStatusCode.OK:
                            return apiResponse.Content;
                        case System.Net.HttpStatusCode.BadRequest:
                            return null;
                        case System.Net.HttpStatusCode.RequestTimeout:
                            await Task.Delay(delay_on_fail);
                            continue;
                        // Unauthorized refreshes the tokens, but the retried request still carries
                        // no header.
                        case System.Net.HttpStatusCode.Unauthorized:
                            await ApiAuthenticationService.RefreshAuthenticationTokens();
                            await Task.Delay(delay_on_token_refresh);
                            continue;
                    }
                }
                catch (Exception ex)
                {
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns only the Success flag of the server's answer. False covers a rejected barcode,
        /// an exception, and twenty attempts without OK.
        /// </summary>
        public static async Task<bool> ValidateBarcode(string barcode)
        {
            Logger.DebugMsg("ApiService.UpdateUserProfile()");
            var Api = RestService.For<IRefitApi>(Constants.ApiUrl);
            int tryCount = 0;

            while (tryCount < max_retries)
            {
                try
                {
                    tryCount++;
                    // The barcode is passed through as given, with no trimming or case change
                    // here.
                    var apiResponse = await Api.CheckIfBarcodeIsValid(barcode, await AuthHelper.GetAuthTokenHeader());
                    switch (apiResponse.StatusCode)
                    {
                        case System.Net.HttpStatusCode.OK:
                            // If Content is null on an OK reply, reading Success throws inside the
                            // try and the catch returns false, so an OK without a body reads as an
                            // invalid barcode.
                            return apiResponse.Content.Success;
                        case System.Net.HttpStatusCode.RequestTimeout:
                            await Task.Delay(delay_on_fail);
                            continue;
                        case System.Net.HttpStatusCode.Unauthorized:
                            await ApiAuthenticationService.RefreshAuthenticationTokens();
                            await Task.Delay(delay_on_token_refresh);
                            continue;
                    }
                }
                catch (Exception ex)
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Unlike the other bool methods here, this one treats a failed check as true. An exception
        /// or twenty attempts without OK report the barcode as already used, and only an OK answer
        /// can yield false.
        /// </summary>
        public static async Task<bool> HasBarcodeAlreadyBeenUsed(string barcode)
        {
            var Api = RestService.For<IRefitApi>(Constants.ApiUrl);
            int tryCount = 0;

            while (tryCount < max_retries)
            {
                try
                {
                    tryCount++;
                    // The barcode is sent unchanged with an auth header on each attempt.
                    var apiResponse = await Api.CheckPrevUsedBarcode(barcode, await AuthHelper.GetAuthTokenHeader());
                    switch (apiResponse.StatusCode)
                    {
                        case System.Net.HttpStatusCode.OK:
                            return apiResponse.Content;
                        case System.Net.HttpStatusCode.RequestTimeout:
                            await Task.Delay(delay_on_fail);
                            continue;
                        case System.Net.HttpStatusCode.Unauthorized:
                            await ApiAuthenticationService.RefreshAuthenticationTokens();
                            await Task.Delay(delay_on_token_refresh);
                            continue;
                    }
                }
                catch (Exception ex)
                {
                    // True here, not false, on an exception.
                    return true;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns true only when an OK reply's body says so. The JSON of the whole SelfTest is
        /// logged before the loop and outside the try, so an exception from that serialisation
        /// reaches the caller instead of becoming false.
        /// </summary>
        public static async Task<bool> SubmitAndImportTest(SelfTest selfTest)
        {
            Logger.DebugMsg("ApiService.SubmitAndImportTest():" + JsonConvert.SerializeObject(selfTest));
            var Api = RestService.For<IRefitApi>(Constants.ApiUrl);
            int tryCount = 0;
            while (tryCount < max_retries)
            {
                try
                {
                    tryCount++;
                    // Each attempt sends the same SelfTest; only timeouts and Unauthorized replies
                    // lead to another attempt.
                    var apiResponse = await Api.SubmitTest(selfTest, await AuthHelper.GetAuthTokenHeader());
                    // Non-OK statuses are logged with the test's UUID before the switch acts.
                    // Timeouts and Unauthorized replies that lead to another attempt each leave a
                    // line too.
                    if(apiResponse.StatusCode != System.Net.HttpStatusCode.OK)
                        Logger.DebugMsg("Response during SubmitAndImportTest for " + selfTest.UUID + " - " + apiResponse.StatusCode.ToString());
                    switch (apiResponse.StatusCode)
                    {
                        case System.Net.HttpStatusCode.OK:
                            return apiResponse.Content;
                        case System.Net.HttpStatusCode.RequestTimeout:
                            await Task.Delay(delay_on_fail);
                            continue;
                        case System.Net.HttpStatusCode.Unauthorized:
                            await ApiAuthenticationService.RefreshAuthenticationTokens();
                            await Task.Delay(delay_on_token_refresh);
                            continue;
                        // Any other status may follow a request the server took; sending it again could
                        // record it twice.
                        default:
                            return false;
                    }
                }
                catch (Exception ex)
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Sends the validation query with an auth header. On OK it returns the server's
        /// TmQueryResult; on an exception or after twenty attempts it returns a new one with
        /// Success false, so callers can read Success without a null check.
        /// </summary>
        public static async Task<TmQueryResult> ValidateOrderNumberOrReference(TmOrderOrReferenceValidation validationQuery)
        {
            var Api = RestService.For<IRefitApi>(Constants.ApiUrl);
            int tryCount = 0;
            while (tryCount < max_retries)
            {
                try
                {                   
                    tryCount++;
                    // Statuses without a case resend the query at once, with no delay.
                    var apiResponse = await Api.ValidateOrderOrReferenceNumber(validationQuery, await AuthHelper.GetAuthTokenHeader());
                    switch (apiResponse.StatusCode)
                    {
                        case System.Net.HttpStatusCode.OK:
                            return apiResponse.Content;
                        case System.Net.HttpStatusCode.RequestTimeout:
                            await Task.Delay(delay_on_fail);
                            continue;
                        case System.Net.HttpStatusCode.Unauthorized:
                            await ApiAuthenticationService.RefreshAuthenticationTokens();
                            await Task.Delay(delay_on_token_refresh);
                            continue;
                    }
                }
                catch (Exception ex)
                {
                    // A new result object is built for each failure; only Success is set, so its
                    // other members keep their defaults.
                    return new TmQueryResult() { Success = false};
                }
            }
            return new TmQueryResult() { Success = false};
        }

        /// <summary>
        /// Returns the user's notifications from an OK reply, or a new empty list on an exception
        /// or after twenty attempts. An empty list therefore does not prove that the user has no
        /// notifications.
        /// </summary>
        public static async Task<List<NotificationItem>> GetNotifications(string uuid)
        {
            var Api = RestService.For<IRefitApi>(Constants.ApiUrl);
            int tryCount = 0;
            while (tryCount < max_retries)
            {
                try
                {
                    tryCount++;
                    // The uuid is sent with an auth header that is awaited anew on each attempt.
                    var apiResponse = await Api.GetUserNotificationsFromBackend(uuid, await AuthHelper.GetAuthTokenHeader());
                    switch (apiResponse.StatusCode)
                    {
                        case System.Net.HttpStatusCode.OK:
                            return apiResponse.Content;
                        case System.Net.HttpStatusCode.RequestTimeout:
                            await Task.Delay(delay_on_fail);
                            continue;
                        case System.Net.HttpStatusCode.Unauthorized:
                            await ApiAuthenticationService.RefreshAuthenticationTokens();
                            await Task.Delay(delay_on_token_refresh);
                            continue;
                    }
                }
                catch (Exception ex)
                {
                    return new List<NotificationItem>();
                }
            }
            return new List<NotificationItem>();
        }

        /// <summary>
        /// Sends the order with an auth header. Only timeouts and Unauthorized replies lead to
        /// another attempt; any other non-OK status returns Success false at once. This is one of
        /// the few methods here with a default case.
        /// </summary>
        public static async Task<TmQueryResult> CreateOrder(CreateOrderData order)
        {
            var Api = RestService.For<IRefitApi>(Constants.ApiUrl);
            int tryCount = 0;
            while (tryCount < max_retries)
            {
                try
                {
                    tryCount++;
                    var apiResponse = await Api.CreateOrder(order, await AuthHelper.GetAuthTokenHeader());
                    // The response content is logged on every attempt, including ones that will be
                    // retried.
                    Logger.DebugMsg("ApiResponse:" + JsonConvert.SerializeObject(apiResponse.Content));
                    // The status is logged next to the content so each attempt, including those
                    // that lead to another try, can be matched to its outcome.
                    Logger.DebugMsg("ApiResponseStatusCode:" + apiResponse.StatusCode);
                    switch (apiResponse.StatusCode)
                    {
                        case System.Net.HttpStatusCode.OK:
                            return apiResponse.Content;
                        case System.Net.HttpStatusCode.RequestTimeout:
                            await Task.Delay(delay_on_fail);
                            continue;
                        case System.Net.HttpStatusCode.Unauthorized:
                            await ApiAuthenticationService.RefreshAuthenticationTokens();
                            await Task.Delay(delay_on_token_refresh);
                            continue;
                        default:
                            // For example, a 400 or 500 reply returns here on the first attempt
                            // instead of sending the order again.
                            return new TmQueryResult() { Success = false };
                    }
                }
                catch (Exception ex)
                {
                    return new TmQueryResult() { Success = false};
                }
            }
            return new TmQueryResult() { Success = false };
        }

        /// <summary>
        /// Sends the given URL for text recognition and returns the string from an OK reply.
        /// BadRequest, exceptions and exhausted attempts all return an empty string, so "" cannot
        /// be told apart from a successful result with no text.
        /// </summary>
        public static async Task<string> RequestOcr(string url)
        {
            var Api = RestService.For<IRefitApi>(Constants.ApiUrl);
            int tryCount = 0;
            while (tryCount < max_retries)
            {
                try
                {
                    tryCount++;
                    // The request object is rebuilt on each attempt from the same url, so every
                    // attempt sends the same data.
                    OcrRequest request = new OcrRequest() { Url = url };
                    var apiResponse = await Api.RequestOcr(request, await AuthHelper.GetAuthTokenHeader());
                    Logger.DebugMsg("ApiResponse:" + JsonConvert.SerializeObject(apiResponse.Content));
                    Logger.DebugMsg("ApiResponseStatusCode:" + apiResponse.StatusCode);
                    switch (apiResponse.StatusCode)
                    {
                        case System.Net.HttpStatusCode.OK:
                            return apiResponse.Content;
                        case System.Net.HttpStatusCode.BadRequest:
                            // BadRequest returns at once without another attempt.
                            return "";
                        case System.Net.HttpStatusCode.RequestTimeout:
                            await Task.Delay(delay_on_fail);
                            continue;
                        case System.Net.HttpStatusCode.Unauthorized:
                            await ApiAuthenticationService.RefreshAuthenticationTokens();
                            await Task.Delay(delay_on_token_refresh);
                            continue;
                    }
                }
                catch (Exception ex)
                {
                    return "";
                }
            }
            return "";
        }

        /// <summary>
        /// Looks up a barcode from name, surname, date of birth and order number. Every failure
        /// path returns a new TmManualBarcodeResponse with Success false rather than null.
        /// </summary>
        public static async Task<TmManualBarcodeResponse> CheckForManualBarcode(string name, string surname, string dob, string orderNumber)
        {
            var Api = RestService.For<IRefitApi>(Constants.ApiUrl);
            int tryCount = 0;
            while (tryCount < max_retries)
            {
                try
                {
                    tryCount++;
                    // Leading and trailing spaces are trimmed from the two names only; dob and
                    // orderNumber are sent as given. A null name or surname makes Trim throw
                    // inside the try, which returns Success false without contacting the server.
                    TmManualBarcodeQuery query = new TmManualBarcodeQuery() { FirstName = name.Trim(), LastName = surname.Trim(), DateOfBirth = dob,OrderNumber = orderNumber };
                    var apiResponse = await Api.CheckForManualBarcode(query, await AuthHelper.GetAuthTokenHeader());
                    Logger.DebugMsg("ApiResponse:" + JsonConvert.SerializeObject(apiResponse.Content));
                    Logger.DebugMsg("ApiResponseStatusCode:" + apiResponse.StatusCode);
                    switch (apiResponse.StatusCode)
                    {
                        case System.Net.HttpStatusCode.OK:
                            return apiResponse.Content;
                        case System.Net.HttpStatusCode.BadRequest:
                            // BadRequest returns at once, in the same shape as the exception and
                            // exhausted-attempt results, so callers see one failure form.
                            return new TmManualBarcodeResponse { Success = false };
                        case System.Net.HttpStatusCode.RequestTimeout:
                            await Task.Delay(delay_on_fail);
                            continue;
                        case System.Net.HttpStatusCode.Unauthorized:
                            await ApiAuthenticationService.RefreshAuthenticationTokens();
                            await Task.Delay(delay_on_token_refresh);
                            continue;
                    }
                }
                catch (Exception ex)
                {
                    return new TmManualBarcodeResponse { Success = false };
                }
            }
            return new TmManualBarcodeResponse { Success = false };
        }

        /// <summary>
        /// Returns the list of country names from an OK reply, or a new empty list on an exception
        /// or after twenty attempts. The endpoint takes no argument other than the auth header.
        /// </summary>
        public static async Task<List<string>> GetListOfCountries()
        {
            var Api = RestService.For<IRefitApi>(Constants.ApiUrl);
            int tryCount = 0;
            while (tryCount < max_retries)
            {
                try
                {
                    tryCount++;
                    // Statuses without a case resend this request with no delay.
                    var apiResponse = await Api.GetCountries(await AuthHelper.GetAuthTokenHeader());
                    switch (apiResponse.StatusCode)
                    {
                        case System.Net.HttpStatusCode.OK:
                            return apiResponse.Content;
                        case System.Net.HttpStatusCode.RequestTimeout:
                            await Task.Delay(delay_on_fail);
                            continue;
                        case System.Net.HttpStatusCode.Unauthorized:
                            await ApiAuthenticationService.RefreshAuthenticationTokens();
                            await Task.Delay(delay_on_token_refresh);
                            continue;
                    }
                }
                catch (Exception ex)
                {
                    return new List<string>();
                }
            }
            return new List<string>();
        }

        /// <summary>
        /// Returns the user's hub events from an OK reply, or a new empty list when the request
        /// throws or runs out of attempts.
        /// </summary>
        public static async Task<List<HubEvent>> GetHubEventsForUser(string uuid)
        {
            var Api = RestService.For<IRefitApi>(Constants.ApiUrl);
            int tryCount = 0;

            while (tryCount < max_retries)
            {
                try
                {
                    tryCount++;
                    // The uuid is sent as given with an auth header on each attempt.
                    var apiResponse = await Api.GetEventsForUser(uuid, await AuthHelper.GetAuthTokenHeader());
                    switch (apiResponse.StatusCode)
                    {
                        case System.Net.HttpStatusCode.OK:
                            return apiResponse.Content;
                        case System.Net.HttpStatusCode.RequestTimeout:
                            await Task.Delay(delay_on_fail);
                            continue;
                        case System.Net.HttpStatusCode.Unauthorized:
                            await ApiAuthenticationService.RefreshAuthenticationTokens();
                            await Task.Delay(delay_on_token_refresh);
                            continue;
                    }
                }
                catch (Exception ex)
                {
                    return new List<HubEvent>();
                }
            }
            return new List<HubEvent>();
        }

        /// <summary>
        /// Sends one HubEvent with an auth header and returns the server's bool. Any status other
        /// than OK, timeout or Unauthorized returns false on that attempt instead of sending the
        /// event again.
        /// </summary>
        public static async Task<bool> AddHubEvents(HubEvent _event)
        {
            var Api = RestService.For<IRefitApi>(Constants.ApiUrl);
            int tryCount = 0;

            while (tryCount < max_retries)
            {
                try
                {
                    tryCount++;
                    // The same event instance goes out on each attempt; only timeouts and
                    // Unauthorized replies lead to another one.
                    var apiResponse = await Api.AddHubEvent(_event, await AuthHelper.GetAuthTokenHeader());
                    switch (apiResponse.StatusCode)
                    {
                        case System.Net.HttpStatusCode.OK:
                            return apiResponse.Content;
                        case System.Net.HttpStatusCode.RequestTimeout:
                            await Task.Delay(delay_on_fail);
                            continue;
                        case System.Net.HttpStatusCode.Unauthorized:
                            await ApiAuthenticationService.RefreshAuthenticationTokens();
                            await Task.Delay(delay_on_token_refresh);
                            continue;
                        default:
                            return false;
                    }
                }
                catch (Exception ex)
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Deletes the event with the given id and returns the bool from an OK reply. False covers
        /// a server answer of false, an exception, and twenty attempts without OK.
        /// </summary>
        public static async Task<bool> DeleteHubEvent(string heid)
        {
            var Api = RestService.For<IRefitApi>(Constants.ApiUrl);
            int tryCount = 0;

            while (tryCount < max_retries)
            {
                try
                {
                    tryCount++;
                    // Statuses without a case, such as 404, resend the delete at once until the
                    // attempts run out.
                    var apiResponse = await Api.RemoveEvent(heid, await AuthHelper.GetAuthTokenHeader());
                    switch (apiResponse.StatusCode)
                    {
                        case System.Net.HttpStatusCode.OK:
                            return apiResponse.Content;
                        case System.Net.HttpStatusCode.RequestTimeout:
                            await Task.Delay(delay_on_fail);
                            continue;
                        case System.Net.HttpStatusCode.Unauthorized:
                            await ApiAuthenticationService.RefreshAuthenticationTokens();
                            await Task.Delay(delay_on_token_refresh);
                            continue;
                    }
                }
                catch (Exception ex)
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Links the user to the doctor with the given refcode and returns the Doctor from an OK
        /// reply, or null on an exception or after twenty attempts.
        /// </summary>
        public static async Task<Doctor> FollowDoctor(string uuid,string refcode)
        {
            var Api = RestService.For<IRefitApi>(Constants.ApiUrl);
            int tryCount = 0;

            while (tryCount < max_retries)
            {
                try
                {
                    tryCount++;
                    // Both strings are sent unchanged. Unlike FindDoctorViaRefCode, the refcode is
                    // not upper-cased here.
                    var apiResponse = await Api.FollowDoctor(uuid, refcode, await AuthHelper.GetAuthTokenHeader());
                    switch (apiResponse.StatusCode)
                    {
                        case System.Net.HttpStatusCode.OK:
                            return apiResponse.Content;
                        case System.Net.HttpStatusCode.RequestTimeout:
                            await Task.Delay(delay_on_fail);
                            continue;
                        case System.Net.HttpStatusCode.Unauthorized:
                            await ApiAuthenticationService.RefreshAuthenticationTokens();
                            await Task.Delay(delay_on_token_refresh);
                            continue;
                    }
                }
                catch (Exception ex)
                {
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Removes the link between the user and the doctor with the given refcode and returns the
        /// bool from an OK reply. False covers both a refusal and a failed request.
        /// </summary>
        public static async Task<bool> UnFollowDoctor(string uuid, string refcode)
        {
            var Api = RestService.For<IRefitApi>(Constants.ApiUrl);
            int tryCount = 0;

            while (tryCount < max_retries)
            {
                try
                {
                    tryCount++;
                    // The refcode is sent as given, without the upper-casing that
                    // FindDoctorViaRefCode applies.
                    var apiResponse = await Api.UnFollowDoctor(uuid, refcode, await AuthHelper.GetAuthTokenHeader());
                    switch (apiResponse.StatusCode)
                    {
                        case System.Net.HttpStatusCode.OK:
                            return apiResponse.Content;
                        case System.Net.HttpStatusCode.RequestTimeout:
                            await Task.Delay(delay_on_fail);
                            continue;
                        case System.Net.HttpStatusCode.Unauthorized:
                            await ApiAuthenticationService.RefreshAuthenticationTokens();
                            await Task.Delay(delay_on_token_refresh);
                            continue;
                    }
                }
                catch (Exception ex)
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the doctors linked to the user from an OK reply, or a new empty list on failure,
        /// so an empty list may mean either no doctors or no answer.
        /// </summary>
        public static async Task<List<Doctor>> GetDoctorsForUser(string uuid)
        {
            var Api = RestService.For<IRefitApi>(Constants.ApiUrl);
            int tryCount = 0;

            while (tryCount < max_retries)
            {
                try
                {
                    tryCount++;
                    var apiResponse = await Api.GetDoctorsForUser(uuid, await AuthHelper.GetAuthTokenHeader());
                    switch (apiResponse.StatusCode)
                    {
                        case System.Net.HttpStatusCode.OK:
                            return apiResponse.Content;
                        case System.Net.HttpStatusCode.RequestTimeout:
                            await Task.Delay(delay_on_fail);
                            continue;
                        case System.Net.HttpStatusCode.Unauthorized:
                            await ApiAuthenticationService.RefreshAuthenticationTokens();
                            await Task.Delay(delay_on_token_refresh);
                            continue;
                    }
                }
                catch (Exception ex)
                {
                    return new List<Doctor>();
                }
            }
            return new List<Doctor>();
        }

        /// <summary>
        /// Sends a new consultation with an auth header and returns the Consultation from an OK
        /// reply. Any status without a case returns null at once, as do exceptions and exhausted
        /// attempts.
        /// </summary>
        public static async Task<Consultation> CreateConsultation(Consultation consultation)
        {
            var Api = RestService.For<IRefitApi>(Constants.ApiUrl);
            int tryCount = 0;

            while (tryCount < max_retries)
            {
                try
                {
                    tryCount++;
                    // The same consultation object is resent only after a timeout or an
                    // Unauthorized reply.
                    var apiResponse = await Api.CreateConsultation(consultation, await AuthHelper.GetAuthTokenHeader());
                    switch (apiResponse.StatusCode)
                    {
                        case System.Net.HttpStatusCode.OK:
                            return apiResponse.Content;
                        case System.Net.HttpStatusCode.RequestTimeout:
                            await Task.Delay(delay_on_fail);
                            continue;
                        case System.Net.HttpStatusCode.Unauthorized:
                            await ApiAuthenticationService.RefreshAuthenticationTokens();
                            await Task.Delay(delay_on_token_refresh);
                            continue;
                        default:
                            return null;
                    }
                }
                catch (Exception ex)
                {
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the Consultation from an OK reply, or null on failure. A caller cannot tell a
        /// null content on OK from a failed request.
        /// </summary>
        public static async Task<Consultation> CheckForIncomingCallRequests(string uuid)
        {
            var Api = RestService.For<IRefitApi>(Constants.ApiUrl);
            int tryCount = 0;

            while (tryCount < max_retries)
            {
                try
                {
                    tryCount++;
                    // Statuses without a case resend the check at once and use up attempts without
                    // any delay.
                    var apiResponse = await Api.CheckForIncomingCallRequests(uuid, await AuthHelper.GetAuthTokenHeader());
                    switch (apiResponse.StatusCode)
                    {
                        case System.Net.HttpStatusCode.OK:
                            return apiResponse.Content;
                        case System.Net.HttpStatusCode.RequestTimeout:
                            await Task.Delay(delay_on_fail);
                            continue;
                        case System.Net.HttpStatusCode.Unauthorized:
                            await ApiAuthenticationService.RefreshAuthenticationTokens();
                            await Task.Delay(delay_on_token_refresh);
                            continue;
                    }
                }
                catch (Exception ex)
                {
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Fetches one consultation by its ucid and returns null on an exception or after twenty
        /// attempts.
        /// </summary>
        public static async Task<Consultation> GetConsultation(string ucid)
        {
            var Api = RestService.For<IRefitApi>(Constants.ApiUrl);
            int tryCount = 0;

            while (tryCount < max_retries)
            {
                try
                {
                    tryCount++;
                    // The ucid is passed through unchanged with an auth header.
                    var apiResponse = await Api.GetConsultation(ucid, await AuthHelper.GetAuthTokenHeader());
                    switch (apiResponse.StatusCode)
                    {
                        case System.Net.HttpStatusCode.OK:
                            return apiResponse.Content;
                        case System.Net.HttpStatusCode.RequestTimeout:
                            await Task.Delay(delay_on_fail);
                            continue;
                        case System.Net.HttpStatusCode.Unauthorized:
                            await ApiAuthenticationService.RefreshAuthenticationTokens();
                            await Task.Delay(delay_on_token_refresh);
                            continue;
                    }
                }
                catch (Exception ex)
                {
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Sends the new status for the consultation and returns the Consultation from an OK reply,
        /// or null. An attempt after a timeout sends the same status again.
        /// </summary>
        public static async Task<Consultation> SetConsultationStatus(string ucid, ConsultationStatus status)
        {
            var Api = RestService.For<IRefitApi>(Constants.ApiUrl);
            int tryCount = 0;

            while (tryCount < max_retries)
            {
                try
                {
                    tryCount++;
                    // The status value goes to the API as given; no check on allowed transitions
                    // is made here.
                    var apiResponse = await Api.SetStatusForConsultation(ucid, status, await AuthHelper.GetAuthTokenHeader());
                    switch (apiResponse.StatusCode)
                    {
                        case System.Net.HttpStatusCode.OK:
                            return apiResponse.Content;
                        case System.Net.HttpStatusCode.RequestTimeout:
                            await Task.Delay(delay_on_fail);
                            continue;
                        case System.Net.HttpStatusCode.Unauthorized:
                            await ApiAuthenticationService.RefreshAuthenticationTokens();
                            await Task.Delay(delay_on_token_refresh);
                            continue;
                    }
                }
                catch (Exception ex)
                {
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Sets status, amount and currency in one request and returns the updated Consultation, or
        /// null on failure.
        /// </summary>
        public static async Task<Consultation> SetStatusAmountAndCurrency(string ucid, ConsultationStatus status,double amount, string currency)
        {
            var Api = RestService.For<IRefitApi>(Constants.ApiUrl);
            int tryCount = 0;

            while (tryCount < max_retries)
            {
                try
                {
                    tryCount++;
                    // amount and currency are passed through unchanged; no range, sign or format
                    // check is made here.
                    var apiResponse = await Api.SetStatusAmountAndCurrencyForConsultation(ucid, status, amount, currency, await AuthHelper.GetAuthTokenHeader());
                    switch (apiResponse.StatusCode)
                    {
                        case System.Net.HttpStatusCode.OK:
                            return apiResponse.Content;
                        case System.Net.HttpStatusCode.RequestTimeout:
                            await Task.Delay(delay_on_fail);
                            continue;
                        case System.Net.HttpStatusCode.Unauthorized:
                            await ApiAuthenticationService.RefreshAuthenticationTokens();
                            await Task.Delay(delay_on_token_refresh);
                            continue;
                    }
                }
                catch (Exception ex)
                {
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Attaches a Document to the consultation and returns the Consultation from an OK reply.
        /// Any status without a case returns null at once instead of sending the document again.
        /// </summary>
        public static async Task<Consultation> AddDocumentToConsultation(string ucid, Document doc)
        {
            var Api = RestService.For<IRefitApi>(Constants.ApiUrl);
            int tryCount = 0;

            while (tryCount < max_retries)
            {
                try
                {
                    tryCount++;
                    // The API method takes the document first and the ucid second, the reverse of
                    // this method's parameters.
                    var apiResponse = await Api.AddDocumentToConsultation(doc, ucid, await AuthHelper.GetAuthTokenHeader());
                    switch (apiResponse.StatusCode)
                    {
                        case System.Net.HttpStatusCode.OK:
                            return apiResponse.Content;
                        case System.Net.HttpStatusCode.RequestTimeout:
                            await Task.Delay(delay_on_fail);
                            continue;
                        case System.Net.HttpStatusCode.Unauthorized:
                            await ApiAuthenticationService.RefreshAuthenticationTokens();
                            await Task.Delay(delay_on_token_refresh);
                            continue;
                        default:
                            return null;
                    }
                }
                catch (Exception ex)
                {
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the Consultation from an OK reply, or null on an exception or after twenty
        /// attempts without OK.
        /// </summary>
        public static async Task<Consultation> CheckForCompletedPendingAck(string uuid)
        {
            var Api = RestService.For<IRefitApi>(Constants.ApiUrl);
            int tryCount = 0;

            while (tryCount < max_retries)
            {
                try
                {
                    tryCount++;
                    // The uuid is sent as given with an auth header on each attempt.
                    var apiResponse = await Api.CheckForCompletedPendingAck(uuid, await AuthHelper.GetAuthTokenHeader());
                    switch (apiResponse.StatusCode)
                    {
                        case System.Net.HttpStatusCode.OK:
                            return apiResponse.Content;
                        case System.Net.HttpStatusCode.RequestTimeout:
                            await Task.Delay(delay_on_fail);
                            continue;
                        case System.Net.HttpStatusCode.Unauthorized:
                            await ApiAuthenticationService.RefreshAuthenticationTokens();
                            await Task.Delay(delay_on_token_refresh);
                            continue;
                    }
                }
                catch (Exception ex)
                {
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the completed consultations for the given uuid from the doctor-side endpoint, or
        /// a new empty list on failure.
        /// </summary>
        public static async Task<List<Consultation>> FetchCompletedConsultationsForDoctor(string uuid)
        {
            var Api = RestService.For<IRefitApi>(Constants.ApiUrl);
            int tryCount = 0;

            while (tryCount < max_retries)
            {
                try
                {
                    tryCount++;
                    // Statuses without a case resend the request at once until the twenty attempts
                    // are used.
                    var apiResponse = await Api.FetchCompletedDoctorsConsultations(uuid, await AuthHelper.GetAuthTokenHeader());
                    switch (apiResponse.StatusCode)
                    {
                        case System.Net.HttpStatusCode.OK:
                            return apiResponse.Content;
                        case System.Net.HttpStatusCode.RequestTimeout:
                            await Task.Delay(delay_on_fail);
                            continue;
                        case System.Net.HttpStatusCode.Unauthorized:
                            await ApiAuthenticationService.RefreshAuthenticationTokens();
                            await Task.Delay(delay_on_token_refresh);
                            continue;
                    }
                }
                catch (Exception ex)
                {
                    return new List<Consultation>();
                }
            }
            return new List<Consultation>();
        }

        /// <summary>
        /// Same shape as FetchCompletedConsultationsForDoctor but calls the user-side endpoint,
        /// with an empty list as the failure value.
        /// </summary>
        public static async Task<List<Consultation>> FetchCompletedConsultationsForUser(string uuid)
        {
            var Api = RestService.For<IRefitApi>(Constants.ApiUrl);
            int tryCount = 0;

            while (tryCount < max_retries)
            {
                try
                {
                    tryCount++;
                    // The uuid is sent unchanged with an auth header.
                    var apiResponse = await Api.FetchCompletedUserConsultations(uuid, await AuthHelper.GetAuthTokenHeader());
                    switch (apiResponse.StatusCode)
                    {
                        case System.Net.HttpStatusCode.OK:
                            return apiResponse.Content;
                        case System.Net.HttpStatusCode.RequestTimeout:
                            await Task.Delay(delay_on_fail);
                            continue;
                        case System.Net.HttpStatusCode.Unauthorized:
                            await ApiAuthenticationService.RefreshAuthenticationTokens();
                            await Task.Delay(delay_on_token_refresh);
                            continue;
                    }
                }
                catch (Exception ex)
                {
                    return new List<Consultation>();
                }
            }
            return new List<Consultation>();
        }

        /// <summary>
        /// Fetches one TestResult by urid and returns null on an exception or after twenty attempts
        /// without OK.
        /// </summary>
        public static async Task<TestResult> FetchTestResultViaTestResultURID(string urid)
        {
            var Api = RestService.For<IRefitApi>(Constants.ApiUrl);
            int tryCount = 0;

            while (tryCount < max_retries)
            {
                try
                {
                    tryCount++;
                    // The third argument is false on every call from this method.
                    var apiResponse = await Api.GetTestResultViaID(urid, await AuthHelper.GetAuthTokenHeader(),false);
                    switch (apiResponse.StatusCode)
                    {
                        case System.Net.HttpStatusCode.OK:
                            return apiResponse.Content;
                        case System.Net.HttpStatusCode.RequestTimeout:
                            await Task.Delay(delay_on_fail);
                            continue;
                        case System.Net.HttpStatusCode.Unauthorized:
                            await ApiAuthenticationService.RefreshAuthenticationTokens();
                            await Task.Delay(delay_on_token_refresh);
                            continue;
                    }
                }
                catch (Exception ex)
                {
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Sends the avatar update with an auth header and returns the User from an OK reply, or
        /// null on failure.
        /// </summary>
        public static async Task<User> UpdateAvatar(UpdateAvatar updateAvatar)
        {
            var Api = RestService.For<IRefitApi>(Constants.ApiUrl);
            int tryCount = 0;

            while (tryCount < max_retries)
            {
                try
                {
                    tryCount++;
                    // The same UpdateAvatar object is resent after a timeout or an Unauthorized
                    // reply.
                    var apiResponse = await Api.UpdateAvatarForUser(updateAvatar, await AuthHelper.GetAuthTokenHeader());
                    switch (apiResponse.StatusCode)
                    {
                        case System.Net.HttpStatusCode.OK:
                            return apiResponse.Content;
                        case System.Net.HttpStatusCode.RequestTimeout:
                            await Task.Delay(delay_on_fail);
                            continue;
                        case System.Net.HttpStatusCode.Unauthorized:
                            await ApiAuthenticationService.RefreshAuthenticationTokens();
                            await Task.Delay(delay_on_token_refresh);
                            continue;
                    }
                }
                catch (Exception ex)
                {
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Looks up a doctor by referral code and returns the Doctor from an OK reply, or null on
        /// failure. Callers may pass the code in any case.
        /// </summary>
        public static async Task<Doctor> FindDoctorViaRefCode(string refcode)
        {
            var Api = RestService.For<IRefitApi>(Constants.ApiUrl);
            int tryCount = 0;

            while(tryCount < max_retries)
            {
                try
                {
                    tryCount++;
                    // ToUpper without arguments follows the current culture's casing rules. A null
                    // refcode throws inside the try, which returns null without contacting the
                    // server.
                    var apiResponse = await Api.FindDoctorViaRef(refcode.ToUpper(), await AuthHelper.GetAuthTokenHeader());
                    switch (apiResponse.StatusCode)
                    {
                        case System.Net.HttpStatusCode.OK:
                            return apiResponse.Content;
                        case System.Net.HttpStatusCode.RequestTimeout:
                            await Task.Delay(delay_on_fail);
                            continue;
                        case System.Net.HttpStatusCode.Unauthorized:
                            await ApiAuthenticationService.RefreshAuthenticationTokens();
                            await Task.Delay(delay_on_token_refresh);
                            continue;
                    }
                }
                catch (Exception ex)
                {
                    return null;
                }
            }
            return null;
        }
    }
}
