/*
 * Declares the JSON shapes for organizations, user profiles and sub-profiles, activity records,
 * roles, web users, and the login, two-factor and password-change requests. Each class is a plain
 * property bag. Json.NET maps every property to the wire key named in its JsonProperty attribute,
 * so a C# name can change freely but the key cannot without changing the JSON. Initializers set
 * the value a newly constructed object has, and a deserialized object keeps that value for any key
 * missing from the JSON. Enum fields use the types declared alongside in this namespace, and User
 * and WebUser both carry a primary role plus a list of secondary roles.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace bridaNia.Api.Models
{
    /// <summary>
    /// Type has no initializer, so an Org built without it reads as OrgType 0, MedicalPractice, not
    /// Undefined. Both timestamps hold DateTimeOffset.MinValue until set. Ticks starts at -1, and a
    /// DateTime tick count is never negative, so -1 cannot be mistaken for a real stamp.
    /// </summary>
    public class Org
    {
        /// <summary>
        /// Unique Organization ID
        /// </summary>
        [JsonProperty(PropertyName = "uoid")]
        public string UOID { get; set; }

        /// <summary>
        /// Parent Organization ID
        /// </summary>
        [JsonProperty(PropertyName = "parentUOID")]
        public string ParentUOID { get; set; }
        
        /// <summary>
        /// Organization Type (Medical Practice, Pharmacy, etc)
        /// </summary>
        [JsonProperty(PropertyName = "type")]
        public OrgType Type { get; set; }
                    
        /// <summary>
        /// Organization Status
        /// </summary>
        [JsonProperty(PropertyName = "status")]
        public OrgStatus Status { get; set; } = OrgStatus.Undefined;
            
        /// <summary>
        /// Organization Name
        /// </summary>
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; } = "";
            
        /// <summary>
        /// Organization Description
        /// </summary>
        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; } = "";
            
        /// <summary>
        /// Organization Email Address
        /// </summary>
        [JsonProperty(PropertyName = "email")]
        public string Email { get; set; } = "";

        /// <summary>
        /// Contact Person Name
        /// </summary>
        [JsonProperty(PropertyName = "contactName")]
        public string ContactName { get; set; } = "";

        /// <summary>
        /// Contact Person Surname
        /// </summary>
        [JsonProperty(PropertyName = "contactSurname")]
        public string ContactSurname { get; set; } = "";

        /// <summary>
        /// Mobile Number
        /// </summary>
        [JsonProperty(PropertyName = "mobileNumber")]
        public string MobileNumber { get; set; } = "";

        /// <summary>
        /// Office/Telephone Number
        /// </summary>
        [JsonProperty(PropertyName = "officeNumber")]
        public string OfficeNumber { get; set; } = "";

        /// <summary>
        /// Organization Logo
        /// </summary>
        [JsonProperty(PropertyName = "logo")]
        public string Logo { get; set; } = "";

        /// <summary>
        /// Addresses
        /// </summary>
        [JsonProperty(PropertyName = "addresses")]
        public List<Address> Addresses { get; set; } = new List<Address>();
        
        /// <summary>
        /// Organization Metadata
        /// </summary>
        [JsonProperty(PropertyName = "orgMeta")]
        public List<Meta> OrgMeta { get; set; } = new List<Meta>();
        
        /// <summary>
        /// List of Payment Methods for this organization 
        /// </summary>
        [JsonProperty(PropertyName = "paymentMethods")]
        public List<PaymentMethod> PaymentMethods { get; set; } = new List<PaymentMethod>();
        
        /// <summary>
        /// Date of creation of this object
        /// </summary>
        [JsonProperty(PropertyName = "dtUtcCreated")]
        public DateTimeOffset DtUtcCreated { get; set; }

        /// <summary>
        /// Date and time of the last update of this object
        /// </summary>
        [JsonProperty(PropertyName = "dtUtcLastModified")]
        public DateTimeOffset DtUtcLastModified { get; set; }

        /// <summary>
        /// Timestamp in Ticks, to indicate if the content has been changed after the last sync
        /// </summary>
        [JsonProperty("ticks")]
        public long Ticks { get; set; } = -1;
    }
    
    /// <summary>
    /// One line of profile content: Tyype holds a LineType such as Heading or Checkbox, Content
    /// holds the text, and Section and Order give its position. Section and Order start at -1 and
    /// Tyype at Undefined, so an unpositioned or untyped line differs from one explicitly set to 0
    /// or PlainText.
    /// </summary>
    public class ProfileContent
    {
        /// <summary>
        /// No initializer, so GUID is null until assigned or read from JSON.
        /// </summary>
        [JsonProperty("guid")]
        public string GUID { get; set; }
        
        [JsonProperty(PropertyName = "type")]
        public LineType Tyype { get; set; } = LineType.Undefined;

        /// <summary>
        /// IsChecked and IsRichText default to false, and IsChecked is stored whatever Tyype holds;
        /// nothing here ties it to LineType.Checkbox.
        /// </summary>
        [JsonProperty(PropertyName = "isChecked")]
        public bool IsChecked { get; set; }
        
        [JsonProperty(PropertyName = "isRichText")]
        public bool IsRichText { get; set; }
        
        [JsonProperty(PropertyName = "section")]
        public int Section { get; set; } = -1;

        [JsonProperty(PropertyName = "order")]
        public int Order { get; set; } = -1;

        [JsonProperty(PropertyName = "content")]
        public string Content { get; set; } = "";
    }
    
    
    /// <summary>
    /// A profile nested in a User's SubProfiles list. ProfileType starts as ProfileType.Sub,
    /// whereas User.ProfileType has no initializer and starts at that enum's zero value.
    /// </summary>
    public class SubProfile
    {
        [JsonProperty("uuid")] 
        public string UUID { get; set; }
        
        [JsonProperty("profileType")] 
        public ProfileType ProfileType { get; set; } = ProfileType.Sub;
        
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; } = "";

        [JsonProperty(PropertyName = "surname")]
        public string Surname { get; set; } = "";

        /// <summary>
        /// Nullable, so an unknown birth date is null rather than DateTime.MinValue. Gender below
        /// also has no initializer and is null, unlike the other strings here, which start as "".
        /// </summary>
        [JsonProperty("dateOfBirth")]
        public DateTime? DateOfBirth { get; set; }
        
        [JsonProperty("gender")]
        public string Gender { get; set; }
        
        [JsonProperty("passportNumber")]
        public string PassportNumber { get; set; } = "";
        
        [JsonProperty("ethnicity")]
        public string Ethnicity { get; set; } = "";

        [JsonProperty("street")]
        public string Street { get; set; } = "";

        [JsonProperty("postalCode")]
        public string PostalCode { get; set; } = "";

        [JsonProperty("city")]
        public string City { get; set; } = "";

        [JsonProperty("country")]
        public string Country { get; set; } = "";

        /// <summary>
        /// Country is free text while CountryISO holds the code; nothing here keeps the two
        /// consistent.
        /// </summary>
        [JsonProperty(PropertyName = "countryIso")]
        public string CountryISO { get; set; } = ""; // ZA, GB etc
        
        [JsonProperty("phone")]
        public string Phone { get; set; } = "";
        
        /// <summary>
        /// DateTimeOffset keeps the offset with the value; an unset one serializes as
        /// DateTimeOffset.MinValue.
        /// </summary>
        [JsonProperty(PropertyName = "dtUtcRegistered")]
        public DateTimeOffset DtUtcRegistered { get; set; }
        
        [JsonProperty(PropertyName="dtUtcLastUpdated")]
        public DateTimeOffset DtUtcLastUpdated { get; set; }
        
        [JsonProperty(PropertyName="avatar")]
        public string Avatar { get; set; } = "";
    }
    
    /// <summary>
    /// Carries only a user id and an avatar string. Both start as "" rather than null, so a missing
    /// key deserializes to an empty string.
    /// </summary>
    public class UpdateAvatar
    {
        [JsonProperty(PropertyName = "uuid")]
        public string UUID { get; set; } = "";

        [JsonProperty(PropertyName = "avatar")]
        public string Avatar { get; set; } = "";
    }
    
    /// <summary>
    /// Each instance gets its own new guest PrimaryRole with an empty permission list, so changing
    /// one user's role never affects another's; that role's GUID and dates stay at their defaults.
    /// Every list property starts empty, so code can add to or iterate it without a null check,
    /// unless the JSON explicitly sends null for that key.
    /// </summary>
    public class User
    {
        [JsonProperty("uuid")] 
        public string UUID { get; set; }
        
        /// <summary>
        /// Starts as "", unlike UUID above, which starts as null; checks should use
        /// string.IsNullOrEmpty to cover both.
        /// </summary>
        [JsonProperty("parentUUID")] 
        public string ParentUUID { get; set; } = "";

        /// <summary>
        /// Subprofiles for member of medical aids
        /// </summary>
        [JsonProperty("subProfiles")]
        public List<SubProfile> SubProfiles { get; set; } = new List<SubProfile>();

        /// <summary>
        /// No initializer, so a new User has the zero value of ProfileType, not ProfileType.Sub as
        /// a SubProfile does.
        /// </summary>
        [JsonProperty("profileType")] 
        public ProfileType ProfileType { get; set; }
        
        /// <summary>
        /// Unique Organization ID
        /// </summary>
        [JsonProperty(PropertyName="uoid")]
        public string UOID { get; set; } = "";

        /// <summary>
        /// Current UCID
        /// </summary>
        [JsonProperty("currentUCID")]
        public string CurrentUCID { get; set; } = "";

        /// <summary>
        /// Web socket connection unique id
        /// </summary>
        [JsonProperty("currentUSID")]
        public string CurrentUSID { get; set; } = "";

        /// <summary>
        /// Current Online Status
        /// </summary>
        [JsonProperty("currentStatus")]
        public OnlineStatus CurrentStatus { get; set; } = OnlineStatus.Undefined;

        /// <summary>
        /// Custom Status Message
        /// </summary>
        [JsonProperty("statusMessage")]
        public string StatusMessage { get; set; } = "";

        /// <summary>
        /// Primary role and access control
        /// </summary>
        [JsonProperty("primaryRole")]
        public UserRole PrimaryRole { get; set; } = new UserRole { Description = "User", Role = Role.Guest, Permissions = new List<AccessPermissions>() };

        /// <summary>
        /// Secondary roles and access control
        /// </summary>
        [JsonProperty("secondaryRoles")]
        public List<UserRole> SecondaryRoles { get; set; } = new List<UserRole>();
            
        /// <summary>
        /// User Title
        /// </summary>
        [JsonProperty(PropertyName="title")]
        public string Title { get; set; } = "";

        /// <summary>
        /// User Name
        /// </summary>
        [JsonProperty(PropertyName="name")]
        public string Name { get; set; } = "";

        /// <summary>
        /// User Surname
        /// </summary>
        [JsonProperty(PropertyName="surname")]
        public string Surname { get; set; } = "";

        [JsonProperty(PropertyName="email")]
        public string Email { get; set; } = "";
            
        /// <summary>
        /// As in SubProfile, DateOfBirth is nullable and Gender has no initializer, so both are
        /// null until set.
        /// </summary>
        [JsonProperty("dateOfBirth")]
        public DateTime? DateOfBirth { get; set; }
        
        [JsonProperty("mobileNumber")]
        public string MobileNumber { get; set; } = "";
        
        [JsonProperty("gender")]
        public string Gender { get; set; }
            
        [JsonProperty("passportNumber")]
        public string PassportNumber { get; set; } = "";
            
        [JsonProperty("ethnicity")]
        public string Ethnicity { get; set; } = "";
           
        [JsonProperty(PropertyName="avatar")]
        public string Avatar { get; set; } = "";
        
        [JsonProperty(PropertyName="userRef")]
        public string UserRef { get; set; } = "";
        
        /// <summary>
        /// MedProfile starts as a new MedicalProfile, but DoctorsProfile below has no initializer
        /// and stays null, so code reading DoctorsProfile must allow for null.
        /// </summary>
        [JsonProperty("medicalProfile")]
        public MedicalProfile MedProfile { get; set; } = new MedicalProfile();
            
        [JsonProperty("doctorsProfile")]
        public DoctorsProfile DoctorsProfile { get; set; }

        [JsonProperty("doctors")]
        public List<Doctor> Doctors { get; set; } = new List<Doctor>();

        [JsonProperty(PropertyName="addresses")]
        public List<Address> Addresses { get; set; } = new List<Address>();

        [JsonProperty("userMeta")]
        public List<Meta> UserMeta { get; set; } = new List<Meta>();
		
        [JsonProperty(PropertyName="memberships")]
        public List<Membership> Memberships { get; set; } = new List<Membership>();

        [JsonProperty(PropertyName="paymentMethods")]
        public List<PaymentMethod> PaymentMethods { get; set; } = new List<PaymentMethod>();

        [JsonProperty(PropertyName="devices")]
        public List<Device> Devices { get; set; } = new List<Device>();
        
        /// <summary>
        /// MuteCommunication defaults to false and CommsOptIn to true. They are independent flags,
        /// and nothing here keeps them consistent with each other.
        /// </summary>
        [JsonProperty(PropertyName="muteCommunication")]
        public bool MuteCommunication { get; set; }

        [JsonProperty(PropertyName="commsOptIn")]
        public bool CommsOptIn { get; set; } = true;
        
        /// <summary>
        /// No initializer, so Hash is null unless set, while the code, salt and password strings
        /// below start as "".
        /// </summary>
        [JsonProperty(PropertyName="hash")] 
        public string Hash { get; set; }

        /// <summary>
        /// The three timestamps hold DateTimeOffset.MinValue until assigned.
        /// </summary>
        [JsonProperty(PropertyName="dtUtcRegistered")]
        public DateTimeOffset DtUtcRegistered { get; set; }

        [JsonProperty(PropertyName="dtUtcLastLogin")]
        public DateTimeOffset DtUtcLastLogin { get; set; }

        [JsonProperty(PropertyName="dtUtcLastUpdated")]
        public DateTimeOffset DtUtcLastUpdated { get; set; }

        [JsonProperty(PropertyName="twoFactorCode")]
        public string TwoFactorCode { get; set; } = "";

        /// <summary>
        /// The C# name is lower-case, but the JsonProperty attribute fixes the wire key, so
        /// renaming the property does not change the JSON.
        /// </summary>
        [JsonProperty(PropertyName="pwdResetCode")]
        public string pwdResetCode { get; set; } = "";

        [JsonProperty(PropertyName="salt")] 
        public string Salt { get; set; } = "";

        [JsonProperty(PropertyName="pwd")] 
        public string Pwd { get; set; } = "";

        /// <summary>
        /// A free string defaulting to "iOS", not the MobilePlatformType enum, so any platform text
        /// is accepted and kept exactly as written.
        /// </summary>
        [JsonProperty(PropertyName="mobileType")]
        public string mobileType { get; set; } = "iOS";

        /// <summary>
        /// AppVersion and Region also carry fixed defaults, so a User built without them reports
        /// version "1.0" in region "UK".
        /// </summary>
        [JsonProperty(PropertyName="appVersion")]
        public string AppVersion { get; set; } = "1.0";

        [JsonProperty(PropertyName="region")]
        public string Region { get; set; } = "UK";
            
        [JsonProperty(PropertyName="pushToken")]
        public string PushToken { get; set; } = "";
            
        [JsonProperty(PropertyName="accessToken")]
        public string AccessToken { get; set; } = "";
        
        [JsonProperty(PropertyName="refreshToken")]
        public string RefreshToken { get; set; } = "";

        /// <summary>
        /// Timestamp in Ticks, to indicate if the content has been changed after the last sync
        /// </summary>
        [JsonProperty("ticks")]
        public long Ticks { get; set; } = -1;
    }
    
    /// <summary>
    /// One recorded activity. Activity is a free string, not the ActivityType enum, so nothing
    /// limits it to that enum's names. Only Meta has an initializer; GUID, UUID, UDID, Activity and
    /// Detail are null until set, and DtUtc holds DateTimeOffset.MinValue.
    /// </summary>
    public class UserActivity
    {
        [JsonProperty("guid")]
        public string GUID { get; set; }
        
        [JsonProperty("uuid")]
        public string UUID { get; set; }
        
        [JsonProperty("udid")]
        public string UDID { get; set; }

        [JsonProperty("activity")]
        public string Activity { get; set; }
        
        [JsonProperty("detail")]
        public string Detail { get; set; }

        [JsonProperty("meta")] 
        public List<Meta> Meta { get; set; } = new List<Meta>();
        
        [JsonProperty(PropertyName="dtUtc")]
        public DateTimeOffset DtUtc { get; set; }
    }
    
    /// <summary>
    /// Pairs a Role with an explicit AccessPermissions list. The list starts empty, so a role lists
    /// no permission until entries are added. Description is null unless set.
    /// </summary>
    public class UserRole
    {
        [JsonProperty("guid")]
        public string GUID { get; set; }
        
        [JsonProperty("role")]
        public Role Role { get; set; }
        
        [JsonProperty("description")]
        public string Description { get; set; }
        
        [JsonProperty("permissions")]
        public List<AccessPermissions> Permissions { get; set; } = new List<AccessPermissions>();
        
        [JsonProperty(PropertyName="dtUtcAdded")]
        public DateTimeOffset DtUtcAdded { get; set; }
        
        [JsonProperty(PropertyName="dtUtcLastUpdated")]
        public DateTimeOffset DtUtcLastUpdated { get; set; }
    }

    /// <summary>
    /// A smaller user record than User: one FullName string, a WebProfile and a WebOnlineStatus.
    /// Like User, each instance gets a new guest PrimaryRole, empty lists and Ticks of -1. Profile
    /// has no initializer and stays null until set.
    /// </summary>
    public class WebUser
    {
        [JsonProperty("uuid")] 
        public string UUID { get; set; }

        [JsonProperty("profile")] 
        public WebProfile Profile { get; set; }
        
        [JsonProperty("status")] 
        public WebOnlineStatus Status { get; set; } = WebOnlineStatus.Undefined;

        /// <summary>
        /// Primary role and access control
        /// </summary>
        [JsonProperty("primaryRole")]
        public UserRole PrimaryRole { get; set; } = new UserRole { Description = "User", Role = Role.Guest, Permissions = new List<AccessPermissions>() };

        /// <summary>
        /// Secondary roles and access control
        /// </summary>
        [JsonProperty("secondaryRoles")]
        public List<UserRole> SecondaryRoles { get; set; } = new List<UserRole>();
            
        [JsonProperty(PropertyName="fullName")]
        public string FullName { get; set; } = "";

        [JsonProperty(PropertyName="email")]
        public string Email { get; set; } = "";
        
        [JsonProperty(PropertyName="avatar")]
        public string Avatar { get; set; } = "";
        
        [JsonProperty("userMeta")]
        public List<Meta> UserMeta { get; set; } = new List<Meta>();
        
        [JsonProperty(PropertyName="dtUtcRegistered")]
        public DateTimeOffset DtUtcRegistered { get; set; }

        [JsonProperty(PropertyName="dtUtcLastLogin")]
        public DateTimeOffset DtUtcLastLogin { get; set; }

        [JsonProperty(PropertyName="dtUtcLastUpdated")]
        public DateTimeOffset DtUtcLastUpdated { get; set; }

        [JsonProperty(PropertyName="twoFactorCode")]
        public string TwoFactorCode { get; set; } = "";

        [JsonProperty(PropertyName="pwdResetCode")]
        public string pwdResetCode { get; set; } = "";

        [JsonProperty(PropertyName="salt")] 
        public string Salt { get; set; } = "";

        [JsonProperty(PropertyName="pwd")] 
        public string Pwd { get; set; } = "";

        [JsonProperty(PropertyName="region")]
        public string Region { get; set; } = "UK";
            
        [JsonProperty(PropertyName="accessToken")]
        public string AccessToken { get; set; } = "";
        
        [JsonProperty(PropertyName="refreshToken")]
        public string RefreshToken { get; set; } = "";

        /// <summary>
        /// Timestamp in Ticks, to indicate if the content has been changed after the last sync
        /// </summary>
        [JsonProperty("ticks")]
        public long Ticks { get; set; } = -1;
    }
    
    /// <summary>
    /// Login Request
    /// </summary>
    public class DtoLoginRequest
    {
        /// <summary>
        /// No initializer, so an omitted loginType deserializes to 0, LoginType.UsernamePassword,
        /// which is also named STANDARD, PasswordLogin and Doctor.
        /// </summary>
        [JsonProperty(PropertyName="loginType")]
        public LoginType LoginType { get; set; }
        
        [JsonProperty(PropertyName="token")]
        public string Token { get; set; } = "";

        [JsonProperty(PropertyName="email")]
        public string Email { get; set; } = "";
        
        [JsonProperty(PropertyName="pwd")]
        public string Pwd { get; set; } = "";
        
        /// <summary>
        /// Defaults to lower-case "ios", while User.mobileType defaults to "iOS", so any comparison
        /// between the two has to ignore case.
        /// </summary>
        [JsonProperty(PropertyName="mobilePlatform")]
        public string MobilePlatform { get; set; } = "ios";
        
        [JsonProperty(PropertyName="uniqueDeviceID")]
        public string UniqueDeviceID { get; set; } = "";
    }   
    
    /// <summary>
    /// Mobile Two-Factor Request
    /// </summary>
    public class DtoMobile2faRequest
    {
        /// <summary>
        /// UUID starts as null, while MobileNumber and Code start as "".
        /// </summary>
        [JsonProperty("uuid")] 
        public string UUID { get; set; }
        
        [JsonProperty(PropertyName="mobileNumber")]
        public string MobileNumber { get; set; } = "";

        [JsonProperty(PropertyName="code")]
        public string Code { get; set; } = "";
    }   
    
    /// <summary>
    /// Password Change Code Verification
    /// </summary>
    public class DtoPasswordChangeCodeVerification
    {
         /// <summary>
         /// Only the email and the code; there is no password field, unlike
         /// DtoPasswordChangeRequest.
         /// </summary>
         [JsonProperty(PropertyName="email")]
        public string Email { get; set; } = "";
        
        [JsonProperty(PropertyName="code")]
        public string Code { get; set; } = "";
    }   
    
    /// <summary>
    /// Password Change Request
    /// </summary>
    public class DtoPasswordChangeRequest
    {
        /// <summary>
        /// Has the same fields as DtoLoginRequest plus Code, with the same defaults; an absent
        /// loginType again means UsernamePassword.
        /// </summary>
        [JsonProperty(PropertyName="loginType")]
        public LoginType LoginType { get; set; }
        
        [JsonProperty(PropertyName="code")]
        public string Code { get; set; } = "";
        
        [JsonProperty(PropertyName="email")]
        public string Email { get; set; } = "";
        
        [JsonProperty(PropertyName="pwd")]
        public string Pwd { get; set; } = "";
        
        [JsonProperty(PropertyName="mobilePlatform")]
        public string MobilePlatform { get; set; } = "ios";
        
        [JsonProperty(PropertyName="uniqueDeviceID")]
        public string UniqueDeviceID { get; set; } = "";
    }   
    
}    
