/*
 * Numeric codes for roles, web profiles, statuses and transaction kinds, where many members are
 * aliases that share another member's value.
 */
using Newtonsoft.Json;

namespace bridaNia.Api.Models
{
    public enum Role
    {
        /// <summary>
        /// An enum field left unset holds 0, which is Guest here, not Undefined.
        /// </summary>
        Undefined = -1,
        Guest = 0,
        User = 1,
        Doctor = 2,
        Pharmacist = 3,
        Partner = 4,
        Advertiser = 5,
        Supplier = 6,
        Influencer = 7,
        Support = 8,
        Reporting = 9,
        SystemAdmin = 10,
        Other = 11,
        // The app's own names: patients (and proxies, as unassigned users) open the patient dashboard, ENGAGEMENT the doctor's.
        Patient = User,
        GeneralUser = User,
        DemoUser = Guest,
        Proxy = Guest,
        ENGAGEMENT = Doctor,
    }

    public enum WebProfile
    {
        Undefined = -1,
        User = 0,
        Support = 1,
        Video = 2,
        Admin = 3,
        SuperAdmin = 4
    }

    public enum WebOnlineStatus
    {
        Undefined = -1,
        Offline = 0,
        Online = 1
    }

    public enum SessionStatus
    {
        Undefined = -1,
        Pending = 0,
        Active = 1,
        Completed = 2,
        Other = 3
    }

    public enum ProfileType
    {
        Primary = 0,
        Sub = 1,
        // The app's other names for the account holder and for a sub-profile.
        User = Primary, MAIN = Primary, MainProfile = Primary, PrimaryUser = Primary, primary = Primary, Self = Primary,
        SubUser = Sub, SUB = Sub, SubProfile = Sub, secondary = Sub, Secondary = Sub,
    }

    public enum PaymentStatus
    {
        Undefined = -1,
        Requested = 0,
        FundsReserved = 1,
        Completed = 2,
        Refunded = 3,
        /// <summary>
        /// No member has a value from 4 to 8; Redeemed and NoCharge compare equal to Completed and
        /// NotRequired.
        /// </summary>
        NotRequired = 9,
        Redeemed = Completed,
        NoCharge = NotRequired,
    }

    public enum ScriptStatus
    {
        Undefined = -1,
        NoScriptRequired = 0,
        ScriptPending = 1,
        ScriptCompleted = 2
    }

    public enum TransactionType
    {
        Unspecified = -1,
        ConsultationFee = 0,
        /// <summary>
        /// No member has the value 1.
        /// </summary>
        Refund = 2,
        Other = 3,
    }

    public enum TransactionStatus
    {
        /// <summary>
        /// Here -1 is a real first state rather than an Undefined marker, and an unset field reads
        /// as Processing.
        /// </summary>
        Requested = -1,
        Processing = 0,
        Completed = 1,
        NotEnoughFunds = 2,
        UnspecifiedError = 3,
    }

    public enum ReviewStatus
    {
        Undefined = -1,
        Uploading = 0,
        Uploaded = 1,
        Pending = 2,
        InReview = 3,
        Completed = 4,
        CompletedArchived = 5,
        // A recorded video waiting for upload, as Component_ConfirmationV2 reads it.
        ReadyForUpload = Pending,
    }
}
