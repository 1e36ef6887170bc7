// Stand-in for the backend's database: the in-memory records the routes read and write, the seed file, and the PDFs and barcode reading the routes need.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using bridaNia.Api.Models;
using SkiaSharp;
using ZXing;

namespace Server
{
    /// <summary>An order of test kits: its number (7 digits + 4 letters), unused test ids and the barcodes on its kits.</summary>
    public class Order
    {
        public string OrderNumber { get; set; } = "";
        public string AppointmentType { get; set; } = "";
        public string LocationCode { get; set; } = "";
        public List<string> TestIds { get; set; }
        public List<string> Barcodes { get; set; } = new List<string>();
        public string TwelveDigitReference { get; set; } = "";
        public string FirstName { get; set; } = "";
        public string LastName { get; set; } = "";
    }

    /// <summary>The contents of seed.json: what only an operator could make.</summary>
    public class Seed
    {
        public int AccessTokenMinutes { get; set; } = 720;
        public int ResultValidHours { get; set; } = 72;
        public List<User> Users { get; set; } = new List<User>();
        public List<TestLocation> Locations { get; set; } = new List<TestLocation>();
        public List<Order> Orders { get; set; } = new List<Order>();
        public List<string> Countries { get; set; } = new List<string>();
        public Dictionary<string, string> SystemUrls { get; set; } = new Dictionary<string, string>();
        /// <summary>Files served at /files/{name}: a .pdf is made from its lines, anything else is an HTML page. The first line is the title.</summary>
        public Dictionary<string, List<string>> Files { get; set; } = new Dictionary<string, List<string>>();
    }

    public class State
    {
        public static readonly JsonSerializerOptions Json = Refit.SystemTextJsonContentSerializer.GetDefaultJsonSerializerOptions();
        static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
        static readonly Random Rng = new Random();

        public readonly Seed Seed;
        public readonly Dictionary<string, User> Users = new Dictionary<string, User>();
        public readonly Dictionary<string, string> Pwd = new Dictionary<string, string>();
        public readonly Dictionary<string, HashSet<string>> Follows = new Dictionary<string, HashSet<string>>();
        public readonly Dictionary<string, (string Uuid, DateTime Expiry)> Access = new Dictionary<string, (string, DateTime)>();
        public readonly Dictionary<string, string> Refresh = new Dictionary<string, string>();
        public readonly Dictionary<string, (string Code, string Token)> ResetCodes = new Dictionary<string, (string, string)>();
        public readonly Dictionary<string, string> Sms = new Dictionary<string, string>();
        public readonly Dictionary<string, TestResult> Results = new Dictionary<string, TestResult>();
        public readonly Dictionary<string, (string Urid, DateTime Expiry)> Otqr = new Dictionary<string, (string, DateTime)>();
        public readonly Dictionary<string, List<NotificationItem>> Notifications = new Dictionary<string, List<NotificationItem>>();
        public readonly Dictionary<string, TestLocation> Locations = new Dictionary<string, TestLocation>(StringComparer.OrdinalIgnoreCase);
        public readonly Dictionary<string, Order> Orders = new Dictionary<string, Order>();
        public readonly HashSet<string> UsedBarcodes = new HashSet<string>();
        public readonly Dictionary<string, SelfTest> SelfTests = new Dictionary<string, SelfTest>();
        public readonly Dictionary<string, Consultation> Consultations = new Dictionary<string, Consultation>();
        public readonly Dictionary<string, AcuityAppointment> Appointments = new Dictionary<string, AcuityAppointment>();

        public State(string seedPath)
        {
            Seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(seedPath), Json);
            foreach (var u in Seed.Users)
            {
                u.UUID = Guid.NewGuid().ToString();
                Pwd[u.UUID] = u.Pwd;
                Normalize(u);
                u.DtUtcRegistered = DateTimeOffset.UtcNow;
                Users[u.UUID] = u;
            }
            foreach (var l in Seed.Locations) Locations[l.LocationCode] = l;
            foreach (var o in Seed.Orders) Orders[OrderKey(o.OrderNumber)] = o;
        }

        // ---- users ----

        public static string Email(string email) => (email ?? "").Replace(" ", "").ToLowerInvariant();

        public User Primary(string email) => Users.Values.FirstOrDefault(u => u.ProfileType == ProfileType.Primary && u.Email == Email(email));

        public User Get(string uuid) => uuid != null && Users.TryGetValue(uuid, out var u) ? u : null;

        public User DoctorByRef(string code) => Users.Values.FirstOrDefault(u => u.PrimaryRole.Role == Role.Doctor && u.UserRef != "" && string.Equals(u.UserRef, code, StringComparison.OrdinalIgnoreCase));

        /// <summary>Fills what the app reads without a null check; never keeps a password on the record.</summary>
        public static void Normalize(User u)
        {
            u.Email = Email(u.Email);
            u.Name ??= ""; u.Surname ??= ""; u.Avatar ??= ""; u.UserRef ??= ""; u.Title ??= ""; u.Gender ??= "";
            u.ParentUUID ??= ""; u.MobileNumber ??= ""; u.PassportNumber ??= ""; u.Ethnicity ??= ""; u.PushToken ??= "";
            u.AppVersion ??= ""; u.mobileType ??= ""; u.StatusMessage ??= "";
            u.Region = string.IsNullOrEmpty(u.Region) ? "UK" : u.Region;
            u.Addresses ??= new List<Address>();
            u.PrimaryRole ??= new UserRole { Role = Role.Guest, Description = "Guest User" };
            u.PrimaryRole.Permissions ??= new List<AccessPermissions>();
            u.SubProfiles = new List<SubProfile>();
            u.Pwd = ""; u.Salt = ""; u.TwoFactorCode = ""; u.pwdResetCode = ""; u.AccessToken = ""; u.RefreshToken = "";
        }

        /// <summary>The user as the app gets it: a copy with its current sub-profiles and no secrets or tokens.</summary>
        public User Out(User u)
        {
            if (u == null) return null;
            var o = JsonSerializer.Deserialize<User>(JsonSerializer.Serialize(u, Json), Json);
            o.SubProfiles = Users.Values.Where(s => s.ParentUUID == u.UUID && s.UUID != u.UUID).OrderBy(s => s.DtUtcRegistered).Select(ToSub).ToList();
            return o;
        }

        public static SubProfile ToSub(User s)
        {
            var a = s.Addresses.FirstOrDefault() ?? new Address();
            return new SubProfile
            {
                UUID = s.UUID, ProfileType = ProfileType.Sub, Name = s.Name, Surname = s.Surname, DateOfBirth = s.DateOfBirth, Gender = s.Gender,
                PassportNumber = s.PassportNumber, Ethnicity = s.Ethnicity, Street = a.Street1 ?? "", PostalCode = a.ZipAreaCode ?? "", City = a.City ?? "",
                Country = a.Country ?? "", CountryISO = a.CountryISO ?? "", Phone = s.MobileNumber, DtUtcRegistered = s.DtUtcRegistered,
                DtUtcLastUpdated = s.DtUtcLastUpdated, Avatar = s.Avatar
            };
        }

        public static Doctor ToDoctor(User u)
        {
            if (u == null) return null;
            var p = u.DoctorsProfile ?? new DoctorsProfile();
            var (text, colour) = u.CurrentStatus switch
            {
                OnlineStatus.Offline or OnlineStatus.Undefined => ("OFFLINE", "#AB0000"),
                OnlineStatus.Online => ("AVAILABLE NOW", "#06A003"),
                _ => ("BUSY", "#E07B00"),
            };
            return new Doctor
            {
                UUID = u.UUID, CurrentStatus = u.CurrentStatus, StatusText = text, StatusColour = colour, StatusMessage = u.StatusMessage,
                TypeOfDoctor = p.TypeOfDoctor ?? "", Qualifications = p.Qualifications ?? "", Bio = p.Bio ?? "", UserRef = u.UserRef, Title = u.Title,
                Name = u.Name, Surname = u.Surname, Email = u.Email, MobileNumber = u.MobileNumber, Avatar = u.Avatar, Region = u.Region,
                PushToken = u.PushToken, DtUtcRegistered = u.DtUtcRegistered, DtUtcLastLogin = u.DtUtcLastLogin, DtUtcLastUpdated = u.DtUtcLastUpdated
            };
        }

        // ---- tokens ----

        public (string Access, string Refresh, DateTime Expiry) Issue(string uuid)
        {
            var a = Guid.NewGuid().ToString("N");
            var r = Guid.NewGuid().ToString("N");
            var exp = DateTime.UtcNow.AddMinutes(Seed.AccessTokenMinutes);
            Access[a] = (uuid, exp);
            Refresh[r] = uuid;
            return (a, r, exp);
        }

        /// <summary>The uuid behind "Bearer token", or null when the token is missing, unknown or expired.</summary>
        public string Caller(string authorization)
        {
            var h = authorization ?? "";
            if (!h.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) return null;
            return Access.TryGetValue(h.Substring(7).Trim(), out var a) && a.Expiry > DateTime.UtcNow ? a.Uuid : null;
        }

        // ---- codes and names ----

        public static string Digits(int n) => string.Concat(Enumerable.Range(0, n).Select(_ => (char)('0' + Rng.Next(10))));

        public static string Letters(int n, string from = "ABCDEFGHJKLMNPQRSTUVWXYZ") => string.Concat(Enumerable.Range(0, n).Select(_ => from[Rng.Next(from.Length)]));

        /// <summary>The order number as the app normalises it: no spaces, '-' or '#', upper case.</summary>
        public static string OrderKey(string number) => (number ?? "").Replace(" ", "").Replace("-", "").Replace("#", "").ToUpperInvariant();

        /// <summary>An enum name from a query string or path: any alias of the app's enums (case-insensitive) or a number.</summary>
        public static T Parse<T>(string name, T fallback) where T : struct, Enum => Enum.TryParse<T>(name, true, out var v) ? v : fallback;

        // ---- files ----

        /// <summary>A one-page PDF with the given lines in Helvetica; the first line is the heading.</summary>
        public static byte[] Pdf(IList<string> lines)
        {
            string Esc(string s) => new string((s ?? "").Select(c => c < 32 || c > 126 ? '?' : c).ToArray()).Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
            var text = new StringBuilder("BT /F1 18 Tf 50 780 Td 22 TL");
            for (int i = 0; i < lines.Count; i++) text.Append(i == 1 ? " /F1 12 Tf T*" : "").Append(" (").Append(Esc(lines[i])).Append(") Tj T*");
            text.Append(" ET");
            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
                "<< /Length " + text.Length + " >>\nstream\n" + text + "\nendstream",
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Length; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objects.Length + 1).Append("\n0000000000 65535 f \n");
            foreach (var o in offsets) pdf.Append(o.ToString("D10")).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(objects.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }

        public static string Html(IList<string> lines) =>
            "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>" + Enc(lines.FirstOrDefault()) + "</title></head><body><h1>" + Enc(lines.FirstOrDefault())
            + "</h1>" + string.Concat(lines.Skip(1).Select(l => "<p>" + Enc(l) + "</p>")) + "</body></html>";

        static string Enc(string s) => System.Net.WebUtility.HtmlEncode(s ?? "");

        // ---- barcode photo ----

        /// <summary>Downloads the photo at url (then without its query, for a SAS the store refuses) and reads the barcode in it; "" when it cannot.</summary>
        public static async Task<string> ReadBarcode(string url)
        {
            foreach (var u in new[] { url, (url ?? "").Split('?')[0] }.Distinct())
            {
                if (!Uri.TryCreate(u, UriKind.Absolute, out var uri) || !uri.Scheme.StartsWith("http")) continue;
                try
                {
                    var bytes = await Http.GetByteArrayAsync(uri);
                    return Decode(bytes) ?? "";
                }
                catch (Exception e) { Console.WriteLine("[ocr] " + u + ": " + e.Message); }
            }
            return "";
        }

        public static string Decode(byte[] image)
        {
            using var bmp = SKBitmap.Decode(image);
            if (bmp == null) return null;
            var px = bmp.Pixels;
            var grey = new byte[px.Length];
            for (int i = 0; i < px.Length; i++) grey[i] = (byte)((px[i].Red * 299 + px[i].Green * 587 + px[i].Blue * 114) / 1000);
            var reader = new BarcodeReaderGeneric { AutoRotate = true, Options = { TryHarder = true } };
            return reader.Decode(new RGBLuminanceSource(grey, bmp.Width, bmp.Height, RGBLuminanceSource.BitmapFormat.Gray8))?.Text;
        }
    }
}
