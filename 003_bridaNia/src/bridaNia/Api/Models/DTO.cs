/*
 * Defines the enums the API and data models use for statuses, types and permissions. Most begin
 * with Undefined = -1 so an unset value differs from every real one, but a field of these types
 * with no initializer starts at 0, not -1. Several members are aliases that share another member's
 * number: they compare equal, and Enum.ToString on that number may return either name.
 */
using System;
using System.Runtime.CompilerServices;

namespace bridaNia.Api.Models
{
    /// <summary>
    /// DiagnoseCovid19 and User are both 1, and None is 0. A check for AccessPermissions.User also
    /// matches an entry stored as DiagnoseCovid19, and a switch cannot list them as separate cases.
    /// </summary>
    public enum AccessPermissions
    {
        Undefined = -1,
        UserGuest = 0,
        UserGeneral = 1,
        ElevatedMedical = 2,
        ElevatedPharmaceutical = 3,
        ElevatedAdvertising = 4,
        SystemAdmin = 5,
        SystemSupport = 6,
        SystemReporting = 7,
        SystemDevelopment = 8,
        Other = 9,
        DiagnoseCovid19 = UserGeneral, User = UserGeneral, None = UserGuest,
    }

    /// <summary>
    /// Numbering starts at 1, so default(ActType) is 0, which no member names; Undefined comes only
    /// from an explicit assignment.
    /// </summary>
    public enum ActType
    {
        Undefined = -1,
        Created = 1,
        Opened = 2,
        Captured = 3,
        Expired = 4,
        Deleted = 5
    }

    public enum ActivityType
    {
        Undefined = -1,
        LoginOpen = 0,
        LogoutClose = 1,
        Navigation = 2,
        Advertising = 3,
        Action = 4,
        Other = 5,
    }

    public enum AddressType
    {
        Undefined = -1,
        Postal = 0,
        Physical = 1,
    }

    public enum AdvertType
    {
        Undefined = -1,
        MobileBanner = 0,
        MobileFullpage = 1,
        MailerBanner = 2,
        Other = 3
    }

    /// <summary>
    /// Same names and numbers as ActivityType, but a separate type, so moving a value between the
    /// two needs a cast.
    /// </summary>
    public enum CampaignType
    {
        Undefined = -1,
        LoginOpen = 0,
        LogoutClose = 1,
        Navigation = 2,
        Advertising = 3,
        Action = 4,
        Other = 5,
    }

    /// <summary>
    /// Values come in bands by stage: 10–12 for requesting, 20–26 for the call, and 30–31 for
    /// completion. Numbers 24 and 27–29 are unused.
    /// </summary>
    public enum ConsultationStatus
    {
        Undefined = -1,
        Requesting = 10,
        Queuing = 11,
        Scheduled = 12,
        AcceptedRequest = 20,
        InitiatingCall = 21,
        InProgress = 22,
        CallCompleted = 23,
        Cancelling = 25,
        Cancelled = 26,
        ConsultationCompletedPendingPatientAck = 30,
        ConsultationCompleted = 31,
        // The names each side of a call uses: the status one side sets is the one the other waits for.
        Initiated = Requesting, Waiting = Requesting,
        DoctorAccepted = AcceptedRequest, DoctorAcceptedCallRequest = AcceptedRequest,
        PatientHasJoined = InProgress,
        Ended = CallCompleted, Completed = CallCompleted,
        DoctorFinished = ConsultationCompletedPendingPatientAck,
        Acknowledged = ConsultationCompleted,
    }

    public enum ConsultationType
    {
        Undefined = -1,
        DirectCall = 0,
        Queued = 1,
        Scheduled = 2,
        Repeat = 3,
        Other = 4,
        Now = DirectCall, Call = DirectCall,
    }

    public enum DeviceStatus
    {
        Undefined = -1,
        Offline = 0,
        OnlineAvailable = 1,
        OnlineBusy = 2,
        StreamingData = 3,
    }

    public enum DeviceType
    {
        Undefined = -1,
        Mobile = 0,
        PC = 1,
        Telemetry = 2
    }
    
    public enum DocumentType
    {
        Undefined = -1,
        Script = 0,
        Sicknote = 1,
        Other = 2,
        SickNote = Sicknote,
    }

    /// <summary>
    /// live and demo alias Production and UAT, so Enum.Parse with its default case-sensitive
    /// matching accepts "live" as well as "Production" and returns the same value.
    /// </summary>
    public enum Env
    {
        Undefined = -1,
        UAT = 0,
        Production = 1,
        live = Production,
        demo = UAT,
    }
    
    public enum EventType
    {
        Undefined = -1,
        ConsultationUpdated = 1,
    }
    
    public enum LineType
    {
        Undefined = -1,
        PlainText = 0,
        Heading = 1,
        SubHeading = 2,
        Checkbox = 3,
        EmptyLine = 4,
    }
    
    /// <summary>
    /// There is no Undefined member, and 0 is UsernamePassword, so any field of this type left
    /// unset reads as a password login.
    /// </summary>
    public enum LoginType
    {
        UsernamePassword = 0,
        TokenOnly = 1,
        Facebook = 2,
        Twitter = 3,
        Other = 4,
        STANDARD = UsernamePassword, PasswordLogin = UsernamePassword, Doctor = UsernamePassword,
    }

    public enum MembershipType
    {
        SupportersPack = 0,
        StreamerArmy = 1,
    }

    /// <summary>
    /// Numbering starts at 1 with no Undefined, so default(MobilePlatformType) is 0, which matches
    /// no name.
    /// </summary>
    public enum MobilePlatformType 
    {
        iOS = 1,
        Android = 2,
        Other = 3
    }
    
    /// <summary>
    /// Available equals Online (1) and Busy equals OnlineInConsultation (5), so a status set
    /// through either alias is indistinguishable from the other name.
    /// </summary>
    public enum OnlineStatus
    {
        Undefined = -1,
        Offline = 0,
        Online = 1,
        OnlineForAppointments = 2,
        OnlineForQ = 3,
        OnlineInQ = 4,
        OnlineInConsultation = 5,
        Available = Online,
        Busy = OnlineInConsultation,
    }

    public enum OrgStatus
    {
        Undefined = -1,
        Pending = 0,
        Active = 1,
        Inactive = 2,
        Suspended = 3
    }

    public enum OrgType
    {
        Undefined = -1,
        MedicalPractice = 0, // doctors, clinics, ...
        Pharmacy = 1, // dispensaries, pharmacists, ...
        Internal = 2, // internal system users
        Other = 3
    }
    
    public enum ParticipantType
    {
        Undefined = -1,
        User = 0, // patient,carer, ...
        Doctor = 1, // doctors
        Other = 2
    }

}
