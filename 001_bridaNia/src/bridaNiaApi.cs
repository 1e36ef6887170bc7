/*
 * Declares a contract for services that supply a single test string.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using bridaNia.Api.Models;
using bridaNia.Models.Auth;
using PhoneNumbers;
using Refit;

namespace bridaNia
{
    /// <summary>
    /// The grouping comments follow the route prefixes. RefreshAuth posts the existing AuthToken as
    /// the body and takes no Authorization header, so it can be called with only the old token in
    /// hand. RegisterUser likewise carries no header, whereas RequestOcr requires one.
    /// </summary>
    public interface IRefitApi
    {
        // Authentication
        [Refit.Post("/Auth/Refresh")]
        Task<Refit.ApiResponse<bridaNia.Models.Auth.AuthToken>> RefreshAuth([Body] bridaNia.Models.Auth.AuthToken token);

        // Vision
        [Refit.Post("/Vision/Ocr")]
        Task<Refit.ApiResponse<string>> RequestOcr([Body] bridaNia.Api.Models.OcrRequest ocrRequest, [Refit.Header("Authorization")] string authorization);

        // User
        [Refit.Post("/User")]
        Task<Refit.ApiResponse<bridaNia.Api.Models.User>> RegisterUser([Body] bridaNia.Api.Models.User user);
        /// <summary>
        /// Unlike RegisterUser above, updating posts to /User/Update and requires the Authorization
        /// header. The returned User comes back as the ApiResponse content.
        /// </summary>
        [Refit.Post("/User/Update")]
        Task<Refit.ApiResponse<bridaNia.Api.Models.User>> UpdateUser([Body] bridaNia.Api.Models.User user, [Refit.Header("Authorization")] string authorization);
        /// <summary>
        /// Takes no Authorization parameter. The Boolean arrives wrapped in ApiResponse, so check
        /// IsSuccessStatusCode before reading Content.
        /// </summary>
        [Refit.Post("/User/UpdateAppVersion")]
        Task<Refit.ApiResponse<Boolean>> UpdateAppVersion([Body] bridaNia.Api.Models.DtoAppVersionUpdate appVersionUpdate);
        /// <summary>
        /// Returns a bare User rather than an ApiResponse, so a login answered with a non-success
        /// status reaches the caller as a Refit ApiException, not as a null or flagged result.
        /// </summary>
        [Refit.Post("/User/Login")]
        Task<bridaNia.Api.Models.User> LoginUser([Body] bridaNia.Api.Models.DtoLoginRequest dtoLogin);
        /// <summary>
        /// The uuid argument is substituted into the path, e.g. GetUserFromBackend("abc", header)
        /// sends GET /User/abc.
        /// </summary>
        [Refit.Get("/User/{uuid}")]
        Task<Refit.ApiResponse<bridaNia.Api.Models.User>> GetUserFromBackend(string uuid, [Refit.Header("Authorization")] string authorization);
        [Refit.Get("/User/Doctors/{uuid}")]
        Task<Refit.ApiResponse<List<Doctor>>> GetDoctorsForUser(string uuid, [Refit.Header("Authorization")] string authorization);
        [Refit.Get("/User/Notifications/{uuid}")]
        Task<Refit.ApiResponse<List<NotificationItem>>> GetUserNotificationsFromBackend(string uuid, [Refit.Header("Authorization")] string authorization);
        /// <summary>
        /// Both uuid and pushToken are path segments. Refit URL-encodes substituted values, so a
        /// token containing reserved characters still forms a single segment.
        /// </summary>
        [Refit.Get("/User/{uuid}/UpdatePushToken/{pushToken}")]
        Task<Refit.ApiResponse<Boolean>> User_UpdatePushToken(string uuid, string pushToken, [Refit.Header("Authorization")] string authorization);
        /// <summary>
        /// The OnlineStatus enum is placed in the query string by Refit's URL parameter formatter.
        /// The result is a bare Boolean, so a failed request throws.
        /// </summary>
        [Refit.Get("/User/{uuid}/setstatus?status={status}")]
        Task<Boolean> SetOnlineStatus(string uuid, Api.Models.OnlineStatus status, [Refit.Header("Authorization")] string authorization);
        [Refit.Post("/User/Avatar")]
        Task<Refit.ApiResponse<bridaNia.Api.Models.User>> UpdateAvatarForUser([Body] bridaNia.Api.Models.UpdateAvatar updateAvatar, [Refit.Header("Authorization")] string authorization);
        /// <summary>
        /// Both number and code travel in the query string of a POST that has no body. The reply is
        /// returned as a plain string.
        /// </summary>
        [Refit.Post("/User/RequestSms2FA?number={number}&code={code}")]
        Task<String> RequestSmsSend(String number, String code, [Refit.Header("Authorization")] string authorization);
        [Refit.Post("/User/ResetRequest")]
        Task<Boolean> RequestPasswordResetEmail(String email);
        [Refit.Post("/User/VerifyReset")]
        Task<String> VerifyPasswordResetCode([Body] bridaNia.Api.Models.DtoPasswordChangeCodeVerification verification);
        /// <summary>
        /// Returns a bare Boolean, so a non-success HTTP status surfaces as an exception rather
        /// than as false.
        /// </summary>
        [Refit.Post("/User/UpdatePassword")]
        Task<Boolean> UpdatePassword([Body] bridaNia.Api.Models.DtoPasswordChangeRequest verification);
        [Refit.Post("/User/UpdateProfile")]
        Task<Refit.ApiResponse<Boolean>> UpdateProfile([Body] bridaNia.Api.Models.SubProfile profile, [Refit.Header("Authorization")] string authorization);
        
        /// <summary>
        /// uuid and refcode each fill a path segment, e.g. FollowDoctor("u1", "R42", header) posts
        /// to /User/FollowDoctor/u1/R42 with no body parameter and yields the Doctor.
        /// </summary>
        [Refit.Post("/User/FollowDoctor/{uuid}/{refcode}")]
        Task<Refit.ApiResponse<Doctor>> FollowDoctor(String uuid, String refcode, [Refit.Header("Authorization")] string authorization);
        [Refit.Post("/User/UnFollowDoctor/{uuid}/{refcode}")]
        Task<Refit.ApiResponse<Boolean>> UnFollowDoctor(String uuid, String refcode, [Refit.Header("Authorization")] string authorization);
        /// <summary>
        /// Looks a doctor up by reference code alone, with no user id in the route.
        /// </summary>
        [Refit.Post("/User/FindDoctorViaRefCode/{refcode}")]
        Task<Refit.ApiResponse<Doctor>> FindDoctorViaRef(String refcode, [Refit.Header("Authorization")] string authorization);

        // Acuity
        [Refit.Get("/Appointment/{dbid}")]
        Task<bridaNia.Api.Models.AcuityAppointment> GetAppointmentFromBackend(string dbid, [Refit.Header("Authorization")] string authorization);
        [Refit.Get("/Appointment/Next/{uuid}")]
        Task<bridaNia.Api.Models.AcuityAppointment> GetNextAppointmentForUUID(String uuid, [Refit.Header("Authorization")] string authorization);
        /// <summary>
        /// The list is deserialized directly, so an error status throws ApiException rather than
        /// yielding an empty list.
        /// </summary>
        [Refit.Get("/Appointment/All/{uuid}")]
        Task<List<bridaNia.Api.Models.AcuityAppointment>> GetAllAppointmentsForUUID(String uuid, [Refit.Header("Authorization")] string authorization);

        // Test Results
        [Get("/Test/ResultViaID/{id}?isScan={isScan}")]
        Task<ApiResponse<TestResult>> GetTestResultViaID(string id, [Header("Authorization")] string authorization, bool isScan = false);
        /// <summary>
        /// isScan defaults to false, as it does in GetTestResultViaID above. Callers that omit it
        /// still send an isScan query value.
        /// </summary>
        [Get("/Test/ResultViaUDID/{udid}?isScan={isScan}")]
        Task<TestResult> GetTestViaUDID(string udid, [Refit.Header("Authorization")] string authorization, bool isScan = false);
        [Get("/Test/ResultsViaUUID/{uuid}")]
        Task<ApiResponse<List<TestResult>>> GetTestsViaUUID(String uuid, [Refit.Header("Authorization")] string authorization);

        // OTQR
        [Post("/Test/OTQR?urid={urid}")]
        Task<String> RequestOTQR(String urid, [Refit.Header("Authorization")] string authorization);
        /// <summary>
        /// Like RequestOTQR above, the urid goes in the query string of a POST with no body
        /// parameter. This call returns a bare Boolean.
        /// </summary>
        [Post("/Test/ClearOTQR?urid={urid}")]
        Task<Boolean> ClearOTQR(String urid, [Refit.Header("Authorization")] string authorization);

        // TestManager
        [Get("/TestManager/LocationCode?code={code}")]
        Task<Refit.ApiResponse<TestLocation>> GetTestLocationDetail(String code, [Refit.Header("Authorization")] string authorization);
        /// <summary>
        /// The SelfTest object is serialized as the request body, and only a Boolean comes back
        /// inside the ApiResponse.
        /// </summary>
        [Post("/TestManager/SubmitTest")]
        Task<Refit.ApiResponse<Boolean>> SubmitTest([Body] bridaNia.Api.Models.SelfTest selfTest, [Refit.Header("Authorization")] string authorization);
        [Post("/TestManager/CreateOrder")]
        Task<Refit.ApiResponse<TmQueryResult>> CreateOrder([Body] bridaNia.Api.Models.CreateOrderData order, [Refit.Header("Authorization")] string authorization);
        /// <summary>
        /// scannedCode is a path segment here, whereas CheckPrevUsedBarcode below passes its
        /// barcode in the query string.
        /// </summary>
        [Get("/TestManager/CheckValidBarcode/{scannedCode}")]
        Task<Refit.ApiResponse<TmQueryResult>> CheckIfBarcodeIsValid(String scannedCode, [Refit.Header("Authorization")] string authorization);
        [Get("/TestManager/Countries")]
        Task<Refit.ApiResponse<List<String>>> GetCountries([Refit.Header("Authorization")] string authorization);
        [Post("/TestManager/CheckForManualBarcode")]
        Task<Refit.ApiResponse<TmManualBarcodeResponse>> CheckForManualBarcode(TmManualBarcodeQuery query, [Refit.Header("Authorization")] string authorization);
        [Get("/TestManager/CheckPrevUsedBarcode?barcode={barcodeScanned}")]
        Task<Refit.ApiResponse<Boolean>> CheckPrevUsedBarcode(String barcodeScanned, [Refit.Header("Authorization")] string authorization);
        /// <summary>
        /// Returns a bare list, so an error status throws instead of producing an empty list.
        /// </summary>
        [Get("/TestManager/MinTestsForUser/{uuid}")]
        Task<List<TestResultMin>> GetMinTestsForUser(String uuid, [Refit.Header("Authorization")] string authorization);
        [Post("/TestManager/ValidateOrderOrReference")]
        Task<Refit.ApiResponse<TmQueryResult>> ValidateOrderOrReferenceNumber([Body] TmOrderOrReferenceValidation orderValidationQuery, [Refit.Header("Authorization")] string authorization);

        // System
        [Post("/System/Url?env={env}&type={type}")]
        Task<String> FetchUrl(Env env, String type);
        /// <summary>
        /// FetchUrl above puts both the Env value and type in the query string of a POST with no
        /// body parameter. None of the three /System calls send an Authorization header. This one
        /// wraps its double in ApiResponse, while the other two return bare values.
        /// </summary>
        [Get("/System/AppVersion")]
        Task<Refit.ApiResponse<double>> FetchLatestAppVersion();
        [Get("/System/ApiVersion")]
        Task<String> FetchApiVersion();

        // Consultation
        [Post("/Consultation")]
        Task<Refit.ApiResponse<Consultation>> CreateConsultation([Body] bridaNia.Api.Models.Consultation consultation, [Refit.Header("Authorization")] string authorization);
        /// <summary>
        /// The ucid route parameter follows the [Body] document in the parameter list. Refit binds
        /// route values by name, not position, so the order does not matter.
        /// </summary>
        [Post("/Consultation/AddDocument/{ucid}")]
        Task<Refit.ApiResponse<Consultation>> AddDocumentToConsultation([Body] bridaNia.Api.Models.Document doc, String ucid, [Refit.Header("Authorization")] string authorization);
        [Get("/Consultation/{ucid}")]
        Task<Refit.ApiResponse<Consultation>> GetConsultation(string ucid, [Refit.Header("Authorization")] string authorization);
        [Get("/Consultation/incoming/{uuid}")]
        Task<Refit.ApiResponse<Consultation>> CheckForIncomingCallRequests(string uuid, [Refit.Header("Authorization")] string authorization);
        [Get("/Consultation/CheckForCompletedPendingAck/{uuid}")]
        Task<Refit.ApiResponse<Api.Models.Consultation>> CheckForCompletedPendingAck(string uuid, [Refit.Header("Authorization")] string authorization);
        [Get("/Consultation/FetchCompletedDoctorsConsultations/{uuid}")]
        Task<Refit.ApiResponse<List<Api.Models.Consultation>>> FetchCompletedDoctorsConsultations(string uuid, [Refit.Header("Authorization")] string authorization);
        [Get("/Consultation/FetchCompletedUserConsultations/{uuid}")]
        Task<Refit.ApiResponse<List<Api.Models.Consultation>>> FetchCompletedUserConsultations(string uuid, [Refit.Header("Authorization")] string authorization);
        [Get("/Consultation/{ucid}/UpdateSessionID/{sessionID}")]
        Task<Api.Models.Consultation> SetSessionIDForConsultation(string ucid, string sessionID);
        /// <summary>
        /// status is a query-string value filled by name from the ConsultationStatus argument, and
        /// the updated Consultation comes back as the ApiResponse content.
        /// </summary>
        [Get("/Consultation/{ucid}/SetStatus?status={status}")]
        Task<Refit.ApiResponse<Api.Models.Consultation>> SetStatusForConsultation(string ucid, Api.Models.ConsultationStatus status, [Refit.Header("Authorization")] string authorization);
        /// <summary>
        /// status, amount and currency are all placed in the query string, each filled from the
        /// parameter of the same name.
        /// </summary>
        [Get("/Consultation/{ucid}/SetStatusAmountAndCurrency?status={status}&amount={amount}&currency={currency}")]
        Task<Refit.ApiResponse<Api.Models.Consultation>> SetStatusAmountAndCurrencyForConsultation(string ucid, Api.Models.ConsultationStatus status, double amount, string currency, [Refit.Header("Authorization")] string authorization);
        

        // Document(s)
        [Post("/Document")]
        Task<string> RequestNewDocument([Body] bridaNia.Api.Models.NewDocumentRequest newDocumentRequest);
        /// <summary>
        /// The ucid is a query value while the DocumentActivity goes in the body. Like
        /// RequestNewDocument above, it takes no Authorization parameter.
        /// </summary>
        [Post("/Document/AddEvent?ucid={ucid}")]
        Task<string> AddDocumentEvent([Body] bridaNia.Api.Models.DocumentActivity _activity, string ucid);

        // Scripts
        [Get("/Script/All")]
        Task<List<Script>> GetAllScripts();
        /// <summary>
        /// uuid goes in the query string. Both script calls return bare lists and send no
        /// Authorization header.
        /// </summary>
        [Get("/Script/ForUser?uuid={uuid}")]
        Task<List<Script>> GetAllScriptsForUser(string uuid);

        // Hub
        [Post("/Hub/Add")]
        Task<Refit.ApiResponse<Boolean>> AddHubEvent([Body] bridaNia.Api.Models.HubEvent _event, [Refit.Header("Authorization")] string authorization);
        /// <summary>
        /// Removal uses GET with the event id in the path. The Boolean result is wrapped in
        /// ApiResponse, unlike the bare lists of the script calls.
        /// </summary>
        [Get("/Hub/Remove/{heid}")]
        Task<Refit.ApiResponse<Boolean>> RemoveEvent(String heid, [Refit.Header("Authorization")] string authorization);
        [Get("/Hub/Events/{uuid}")]
        Task<Refit.ApiResponse<List<HubEvent>>> GetEventsForUser(String uuid, [Refit.Header("Authorization")] string authorization);

    }

    /// <summary>
    /// Stands apart from the HTTP client as a single-method contract for turning a video at a given
    /// location into MP4.
    /// </summary>
    public interface IVideoConversion
    {
        /// <summary>
        /// Takes the source video's location and completes asynchronously with a string result.
        /// </summary>
        Task<string> ConvertToMP4(string videoLocation);
    }
}
