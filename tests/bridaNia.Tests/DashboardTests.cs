/*
 * Drives the app on a simulated phone through Harness and checks both what the screen shows and
 * what the server stores, reading the server through h.Http. Most tests get their account from
 * Patient, which registers, logs in on the API and lets a setup callback create sub-profiles and
 * results before the app starts, then starts the app and logs in on it. SubProfile, Result and
 * User work through the same API as that account. Named reads controls from the shown popup or
 * page on the phone's main thread, and Pdf and File build on it. Png writes QR images that the
 * scan and photo steps read from disk.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Rg.Plugins.Popup.Services;
using SkiaSharp;
using Xamarin.Forms;
using Xunit;
using ZXing;

namespace bridaNia.Tests
{
    /// <summary>J6-J14 and J21: the patient dashboard, profiles, certificates, notifications, QR codes, gatekeeper, web pages, push.</summary>
    public class DashboardTests
    {
        /// <summary>
        /// Api always sends Pwd, so every account these tests log in on the API must be registered
        /// with this password.
        /// </summary>
        const string Email = "pat@x.example", Pwd = "Secret123!";

        /// <summary>An account holder (Pat Ient) logged in on the phone with the full (not Lite) dashboard, after setup (given the
        /// harness and the holder's uuid); h.Http speaks as them.</summary>
        static Harness Patient(out string uuid, Action<Harness, string> setup = null, string platform = "Android", string region = "UK")
        {
            // The order matters: setup runs after registration and the API login but before
            // h.Start, so the data it creates is already on the server when the app first loads
            // the dashboard.
            var h = new Harness();
            h.Register(Email, Pwd, region);
            uuid = Api(h, Email);
            setup?.Invoke(h, uuid);
            // FaceApiUrl points the app's face detection at the harness server, which J9 relies on
            // to refuse a file that is not a picture.
            h.Start(platform, ("Lite", "False"), ("FaceApiUrl", h.Url + "/face/v1.0/detect"));
            h.LogIn(Email, Pwd);
            return h;
        }

        /// <summary>Logs in on h.Http; returns the uuid.</summary>
        static string Api(Harness h, string email)
        {
            // .Result blocks until each step is done; the accessToken becomes the Bearer header,
            // so h.Http acts as this user until a later Api call replaces it.
            var user = h.Http.PostAsJsonAsync("/api/v2/User/Login", new { email, pwd = Pwd }).Result.Content.ReadFromJsonAsync<JsonElement>().Result;
            h.Http.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", user.GetProperty("accessToken").GetString());
            return user.GetProperty("uuid").GetString();
        }

        /// <summary>
        /// The surname and email are fixed, so a sub-profile shows on the dashboard as its own name
        /// plus the holder's surname.
        /// </summary>
        static string SubProfile(Harness h, string parent, string name) =>
            h.Http.PostAsJsonAsync("/api/v2/User", new { parentUUID = parent, name, surname = "Ient", email = Email }).Result
                .Content.ReadFromJsonAsync<JsonElement>().Result.GetProperty("uuid").GetString();

        /// <summary>A self-test result the server records (POST /TestManager/SubmitTest), tested the given hours ago.</summary>
        static void Result(Harness h, string uuid, string parent, string result, double hoursAgo = 1) =>
            Assert.True(h.Http.PostAsJsonAsync("/api/v2/TestManager/SubmitTest", new { uuid, parentUUID = parent,
                data = new { result, testedDate = DateTimeOffset.UtcNow.AddHours(-hoursAgo), appointmentType = "GeneralLF" } }).Result.Content.ReadFromJsonAsync<bool>().Result);

        /// <summary>
        /// The whole user record as JSON, read with the token Api set.
        /// </summary>
        static JsonElement User(Harness h, string uuid) => h.Http.GetFromJsonAsync<JsonElement>("/api/v2/User/" + uuid).Result;

        /// <summary>What read gives of the named element of the top popup, else of the page shown in the flyout's detail.</summary>
        static R Named<T, R>(Harness h, string name, Func<T, R> read) where T : Element => h.Phone.OnMain(() =>
        {
            // A popup covers the page, so the most recently pushed popup is searched first.
            Page page = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (page == null)
            {
                // Without a popup, the search walks down through page containers from the flyout's
                // detail to the page actually shown.
                page = ((FlyoutPage)h.Phone.App.MainPage).Detail;
                while (page is IPageContainer<Page> container) page = container.CurrentPage;
            }
            // FindByName searches that page's name scope only, so an element on a covered page is
            // not found while a popup is open.
            return read(page.FindByName<T>(name));
        });

        /// <summary>
        /// Gives null when the image shows a remote or unset source rather than a file, which lets
        /// J9 poll until the downloaded copy is shown.
        /// </summary>
        static string File(Harness h, string name) => Named<Image, string>(h, name, i => (i.Source as FileImageSource)?.File);

        /// <summary>The text of the PDF the open viewer loaded.</summary>
        static string Pdf(Harness h) => System.Text.Encoding.ASCII.GetString((byte[])typeof(Syncfusion.SfPdfViewer.XForms.SfPdfViewer)
            .GetField("document", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(Named<View, View>(h, "pdfViewerControl", v => v)));

        /// <summary>A PNG of a QR code of text (also a photo for the camera).</summary>
        static string Png(Harness h, string text)
        {
            // A fresh name for each image, so the several QR codes one test makes never overwrite
            // each other.
            var path = Path.Combine(h.DataDirectory, Guid.NewGuid().ToString("N") + ".png");
            var p = new BarcodeWriterPixelData { Format = BarcodeFormat.QR_CODE, Options = { Width = 300, Height = 300, Margin = 2 } }.Write(text);
            using var bitmap = new SKBitmap(new SKImageInfo(p.Width, p.Height, SKColorType.Bgra8888));
            // The writer's pixel data is copied straight into the bitmap's memory, which fits
            // because both use four bytes per pixel; a black-and-white code reads the same
            // whatever the channel order.
            System.Runtime.InteropServices.Marshal.Copy(p.Pixels, 0, bitmap.GetPixels(), p.Pixels.Length);
            using (var file = System.IO.File.Create(path)) bitmap.Encode(file, SKEncodedImageFormat.Png, 100);
            return path;
        }

        /// <summary>
        /// The strip shows one button per profile, and tapping one switches the name and status
        /// shown.
        /// </summary>
        [Fact]
        public void J6DashboardStripShowsEachProfilesStatus()
        {
            using var h = Patient(out var me, (h, me) =>
            {
                Result(h, me, me, "Positive");
                Result(h, SubProfile(h, me, "Kid"), me, "Negative", 2);
            });
            // Two taps on ButtonClose clear the popups over the dashboard before the strip is
            // read.
            var s = h.Do("tap ButtonClose", "tap ButtonClose");
            // Screen lines read "TEXT  #name", with the name and status shown upper-cased.
            Assert.Contains("PAT IENT  #lblName\nPOSITIVE  #lblStatus", s);
            Assert.Contains("KID IENT  #lblName\nNEGATIVE  #lblStatus", h.Do("tap Kid"));
            Assert.Contains("PAT IENT  #lblName\nPOSITIVE  #lblStatus", h.Do("tap Pat"));
            Assert.Contains("# EditProfilePageAndroid", h.Do("tap NEW"));
        }

        [Fact]
        public void BannerShowsNegativePositiveExpiredAndUnknown()
        {
            using var h = Patient(out _, (h, me) =>
            {
                // One sub-profile for each banner case; the fourth never gets a result.
                string[] kids = { SubProfile(h, me, "Neg"), SubProfile(h, me, "Old"), SubProfile(h, me, "Void"), SubProfile(h, me, "None") };
                // The negatives 71 and 73 hours old fall on either side of the point where the
                // banner marks a negative as expired.
                Result(h, kids[0], me, "Negative", 71);
                Result(h, kids[1], me, "Negative", 73);
                Result(h, kids[2], me, "Void");
                Result(h, kids[1], me, "Positive", 200); // older than the expired negative: not the last test
            });
            while (h.Phone.OnMain(() => PopupNavigation.Instance.PopupStack.Count) > 0) h.Do("tap ButtonClose");
            bool Expired() => Named<Image, bool>(h, "imgExpired", i => i.IsVisible);
            Assert.Contains("NEGATIVE  #lblStatus", h.Do("tap Neg"));
            Assert.False(Expired());
            Assert.Contains("NEGATIVE  #lblStatus", h.Do("tap Old"));
            Assert.True(Expired());
            // A void result is shown as not tested, and its expired mark stays hidden.
            Assert.Contains("NOT TESTED  #lblStatus", h.Do("tap Void"));
            Assert.False(Expired());
            Assert.Contains("NOT TESTED  #lblStatus\nLAST DATE TESTED - UNKNOWN", h.Do("tap None"));
        }

        [Fact]
        public void J7EditOwnProfileOnBothPlatforms()
        {
            using var h = Patient(out var me);
            var s = h.Do("tap EDIT PROFILE", "type entryRegistrationName Patricia", "pick genderPicker Female", "tap Button_SaveChanges");
            Assert.Contains("PATRICIA IENT  #lblName", s);
            // The flyout menu shows the saved name too, not only the dashboard.
            Assert.Contains("PATRICIA IENT  #lblName", h.Do("menu"));
            Assert.Equal("Female", User(h, me).GetProperty("gender").GetString());
            // The app is restarted as the iOS build without a new LogIn, so the account is still
            // logged in; the iOS form is then checked the same way.
            h.Start("iOS", ("Lite", "False"));
            s = h.Do("tap EDIT PROFILE", "type entryRegistrationSurname Smith", "pick dobPicker 1990-05-04", "pick genderPicker Female", "tap Button_SaveChanges");
            Assert.Contains("PATRICIA SMITH  #lblName", s);
            Assert.Contains("PATRICIA SMITH  #lblName", h.Do("menu"));
            // StartsWith, because the server's dateOfBirth carries a time after the date.
            Assert.StartsWith("1990-05-04", User(h, me).GetProperty("dateOfBirth").GetString());
        }

        [Fact]
        public void J8AddASubProfileThenEditIt()
        {
            using var h = Patient(out var me, platform: "iOS");
            // The trailing "wait 2" gives the save time to reach the server before the server is
            // read.
            var s = h.Do("tap EDIT PROFILE", "tap Add Profile +", "tap GridAvatar", "type entryRegistrationName Kid", "type entryRegistrationSurname Ient",
                "pick dobPicker 2015-02-03", "pick genderPicker Male", "tap Button_SaveChanges", "wait 2");
            Assert.Contains("[tap] Kid", s);
            var kid = User(h, me).GetProperty("subProfiles")[0];
            Assert.Equal("Kid", kid.GetProperty("name").GetString());
            h.Start("Android", ("Lite", "False"));
            // After a restart on Android, row 2 of lvProfiles selects the new sub-profile, and the
            // page switches to sub-profile editing.
            s = h.Do("tap EDIT PROFILE", "tap Choose Profile", "row lvProfiles 2");
            Assert.Contains("SUB-PROFILE  #Label_PrimaryHeading", s);
            Assert.Contains("[tap] Kidd", h.Do("type entryRegistrationName Kidd", "tap Button_SaveChanges", "wait 2"));
            // The rename is stored under the sub-profile's own uuid, not the holder's.
            Assert.Equal("Kidd", User(h, kid.GetProperty("uuid").GetString()).GetProperty("name").GetString());
        }

        [Fact]
        public void J9ProfileImagesAreUploadedAndShownAfterARestart()
        {
            string kid = null;
            using var h = Patient(out var me, (h, me) => kid = SubProfile(h, me, "Kid"));
            var photo = Png(h, "a face");
            var notPhoto = Path.Combine(h.DataDirectory, "note.png");
            // A text file with an image's extension, in which the face service can find no face.
            System.IO.File.WriteAllText(notPhoto, "not a picture");
            // A picture in which the face service finds no face is not uploaded.
            h.Do("tap EDIT PROFILE", "tap Update Image", "tap ButtonUpdateImage", "photo " + notPhoto);
            Assert.Contains("[loading] Your face could not be clearly detected, please try again", h.Phone.Told);
            // Avatar stays empty, so nothing was uploaded.
            Assert.Equal("", User(h, me).GetProperty("avatar").GetString());
            h.Do("tap ButtonUpdateImage", "photo " + photo);
            var avatar = User(h, me).GetProperty("avatar").GetString();
            // The upload lands in the profile container of Azurite's development account, and the
            // server stores that blob address as the avatar.
            Assert.StartsWith(Azurite.Url + "/devstoreaccount1/profile/", avatar);
            Assert.Equal(System.IO.File.ReadAllBytes(photo), h.Http.GetByteArrayAsync(avatar).Result);
            // The edit page shows the uploaded picture by its remote address, through the
            // AvatarView that is GridAvatar's first child.
            Assert.Equal(avatar, Named<Grid, string>(h, "GridAvatar", g => ((UriImageSource)((Xamarin.CommunityToolkit.UI.Views.AvatarView)g.Children[0]).Source).Uri.ToString()));
            // A photo that storage does not take keeps the stored image, and the popup stays open.
            var storage = Constants.ProfileStorageConnectionString;
            // An empty connection string makes the upload fail; Constants is static, so the value
            // is put back before anything else needs storage.
            Constants.ProfileStorageConnectionString = "";
            Assert.Contains("# SetProfileImagePopup", h.Do("tap Update Image", "tap ButtonUpdateImage", "photo " + photo));
            Assert.Contains("[loading] Something went wrong - please try again", h.Phone.Told);
            Assert.Equal(avatar, User(h, me).GetProperty("avatar").GetString());
            Constants.ProfileStorageConnectionString = storage;
            h.Do("tap ButtonClose");
            // The sub-profile's image, from the same page.
            h.Do("tap Choose Profile", "row lvProfiles 2", "tap Update Image", "tap ButtonUpdateImage", "photo " + photo);
            var kidAvatar = User(h, kid).GetProperty("avatar").GetString();
            Assert.StartsWith(Azurite.Url + "/devstoreaccount1/profile/", kidAvatar);
            Assert.NotEqual(avatar, kidAvatar);
            // The dashboard and menu show the downloaded copy, also after a restart that downloads it again.
            var local = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Path.GetFileName(avatar));
            var kidLocal = Path.Combine(Path.GetDirectoryName(local), Path.GetFileName(kidAvatar));
            // The first pass only goes back to the dashboard; the second deletes both local copies
            // and restarts, so the app has to download them again.
            for (int restart = 0; restart < 2; restart++)
            {
                if (restart == 1)
                {
                    System.IO.File.Delete(local);
                    System.IO.File.Delete(kidLocal);
                    h.Start("Android", ("Lite", "False"));
                }
                else h.Do("back");
                // Polls up to 20 one-second waits, because the download finishes after the
                // dashboard appears.
                for (int i = 0; i < 20 && File(h, "circleImageAvatar") != local; i++) h.Do("wait 1");
                Assert.Equal(local, File(h, "circleImageAvatar"));
                Assert.Equal(System.IO.File.ReadAllBytes(photo), System.IO.File.ReadAllBytes(local));
                h.Do("tap Kid");
                Assert.Equal(kidLocal, File(h, "circleImageAvatar"));
                h.Do("tap Pat", "menu");
                // The flyout menu's avatar is read directly, because Named searches only the
                // detail page and popups.
                Assert.Equal(local, h.Phone.OnMain(() => (((FlyoutPage)h.Phone.App.MainPage).Flyout.FindByName<Image>("circleImageAvatar").Source as FileImageSource)?.File));
                h.Do("menu");
            }
            // Deleted so that a later run starts without these copies.
            System.IO.File.Delete(local);
            System.IO.File.Delete(kidLocal);
        }

        [Fact]
        public void J10CertificatesOfTheSelectedProfile()
        {
            string kid = null;
            using var h = Patient(out var me, (h, me) => { kid = SubProfile(h, me, "Kid"); SubProfile(h, me, "Ann"); });
            // The first CERTIFICATES tap comes before any result exists, so it only shows a
            // message.
            h.Do("tap CERTIFICATES", "wait 2");
            Assert.Contains("[loading] No certificates currently available", h.Phone.Told);
            Result(h, me, me, "Negative");
            Result(h, kid, me, "Positive", 2);
            // With results recorded, the certificate opens in a PDF viewer popup for the selected
            // profile.
            Assert.Contains("# PdfViewerPopup", h.Do("tap CERTIFICATES"));
            Assert.Contains("(Name: Pat Ient)", Pdf(h));
            Assert.Contains("(Result: Negative)", Pdf(h));
            h.Do("tap ButtonClose", "tap Kid", "tap CERTIFICATES");
            Assert.Contains("(Name: Kid Ient)", Pdf(h));
            // The profile named Ann never gets a result, so the app shows that no certificate is
            // available for it.
            h.Do("tap ButtonClose", "tap Ann", "tap CERTIFICATES", "wait 2");
            Assert.Contains("[loading] No certificate available for this profile", h.Phone.Told);
            var s = h.Do("menu", "tap menuDocuments");
            Assert.Contains("# VIEW DOCUMENTS (DocumentsPage)", s);
            // The documents page lists certificates too; row 2 opens the positive one.
            h.Do("row lvDocuments 2");
            Assert.Contains("(Result: Positive)", Pdf(h));
        }

        [Fact]
        public void J11ARecordedResultIsNotifiedOnceByThePoll()
        {
            using var h = Patient(out var me);
            // The result is recorded after the app has started, so only the background poll can
            // bring it to the phone.
            Result(h, me, me, "Negative");
            var s = h.Do("wait 61");
            Assert.Contains("# TestNotificationPopup", s);
            Assert.Contains("PAT IENT  #labelName\nGENERALLF  #labelTestType\nCOVID-19\nNEGATIVE  #labelResult", s);
            s = h.Do("tap ButtonClose");
            Assert.Contains("NEGATIVE  #lblStatus", s);
            // Leaving the dashboard and coming back shows no second popup, so each result is
            // notified once.
            Assert.DoesNotContain("# TestNotificationPopup", h.Do("tap EDIT PROFILE", "back", "wait 2"));
        }

        [Fact]
        public void J12StatusQrIsAOneTimeCodeThatTurnsScannedAndIsClearedOnClose()
        {
            using var h = Patient(out _, (h, me) => Result(h, me, me, "Negative"));
            h.Do("tap ButtonClose", "tap QR CODE");
            var code = Named<Syncfusion.SfBarcode.XForms.SfBarcode, string>(h, "QrCode", q => q.Text);
            // Ten characters from A to Z and 2 to 9; the digits 0 and 1 never appear.
            Assert.Matches("^[A-Z2-9]{10}$", code);
            // The code is shown at full opacity before anyone scans it.
            Assert.Equal(1, Named<View, double>(h, "QrCode", q => q.Opacity));
            string Verify(string c)
            {
                // Verify asks for the result by code as a gatekeeper does, sending a fixed
                // Authorization header rather than the holder's token.
                using var req = new HttpRequestMessage(HttpMethod.Get, "/api/v2/Test/ResultViaUDID/" + c + "?isScan=False");
                req.Headers.TryAddWithoutValidation("Authorization", "QR_API_TOKEN_PLACEHOLDER");
                return h.Http.SendAsync(req).Result.Content.ReadAsStringAsync().Result;
            }
            Assert.Contains("\"result\":\"Negative\"", Verify(code));
            // A ScanInProgress push marks the popup as scanned.
            Assert.Contains("SCANNED  #labelDT", h.Do("push type=ScanInProgress"));
            h.Do("tap ButtonClose");
            // Closing the popup clears the code, so the server then answers with JSON null.
            Assert.Equal("null", Verify(code));
        }

        [Fact]
        public void J13GatekeeperScansTheQrTheAppShows()
        {
            using var h = Patient(out _, (h, me) => Result(h, me, me, "Positive"));
            // the file of the QR code the popup shows
            var qr = System.Text.RegularExpressions.Regex.Match(h.Do("tap ButtonClose", "tap QR CODE"), @"\[image\] (\S+)").Groups[1].Value;
            h.Start("Android", ("Lite", "False")); // the other phone: the popup is not closed, so its code stays valid
            var s = h.Do("menu", "tap menuScanner", "scan " + qr);
            Assert.Contains("# QRVerificationPopup", s);
            Assert.Contains("PAT IENT", s);
            Assert.Contains("POSITIVE", s);
        }

        [Fact]
        public void GatekeeperTakesAScannedAddressOrABareCodeOnce()
        {
            using var h = new Harness();
            h.Register(Email, Pwd);
            var me = Api(h, Email);
            Result(h, me, me, "Negative");
            // The urid of the holder's first recorded result, which OTQR needs to make one-time
            // codes.
            var urid = h.Http.GetFromJsonAsync<JsonElement>("/api/v2/Test/ResultsViaUUID/" + me).Result[0].GetProperty("urid").GetString();
            // Each call asks the server for a new one-time code, so the address and the bare code
            // carry different codes.
            string Code() => h.Http.PostAsync("/api/v2/Test/OTQR?urid=" + urid, null).Result.Content.ReadAsStringAsync().Result;
            var address = Png(h, "https://scan-verify.example/verify?t=" + Code());
            var bare = Png(h, Code());
            // Each code is taken once; an address without the code, or an unknown code, is refused. (A phone each time: closing
            // the result wakes every gatekeeper page that lives on in this process.)
            foreach (var (png, valid) in new[] { (address, true), (bare, true), (bare, false), (Png(h, "https://scan-verify.example/verify"), false), (Png(h, "NOSUCHCODE"), false) })
            {
                h.Start("Android", ("Lite", "False"));
                var screen = h.Do("tap buttonGateKeeper", "scan " + png, "wait 4");
                // Each case is accepted only when the result popup appears with the negative
                // result, and refused only when the phone shows the invalid message.
                Assert.Equal(valid, screen.Contains("# QRVerificationPopup") && screen.Contains("NEGATIVE"));
                Assert.Equal(!valid, h.Phone.Told.Contains("[busy] Invalid or Expired"));
            }
        }

        [Fact]
        public void J14WebPagesOpenTheAddressesTheServerGives()
        {
            using var h = Patient(out _);
            // Web keeps the text after "[web] " up to the "  #" that starts the element name on
            // the first such line.
            string Web(params string[] commands) => h.Do(commands).Split('\n').First(l => l.StartsWith("[web] ")).Substring(6).Split("  #")[0];
            // BOOKINGS adds the holder's first name, last name and URL-encoded email to the
            // booking page; the menu entry opens it without them.
            Assert.Equal(h.Url + "/files/bookings.html?firstName=Pat&lastName=Ient&email=pat%40x.example", Web("tap BOOKINGS"));
            Assert.Equal(h.Url + "/files/tests2go.html", Web("back", "tap TESTS2GO"));
            Assert.Equal(h.Url + "/files/trip_cover.html", Web("back", "tap NORTHWIND TRIP COVER"));
            Assert.Equal(h.Url + "/files/bookings.html", Web("back", "menu", "tap menuBookings"));
            Assert.Equal(h.Url + "/files/tests2go.html", Web("back", "menu", "tap menuTestsToGo"));
            // No busy indicator is left on screen after the pages open.
            Assert.DoesNotContain("(busy)", h.Phone.Screen());
            // An account registered in the SA region logs in and sees the info page instead.
            h.Register("sa@x.example", Pwd, "SA");
            h.Do("back", "menu", "tap LOGOUT");
            h.LogIn("sa@x.example", Pwd);
            Assert.Equal(h.Url + "/files/info.html", Web("tap INFO"));
            Assert.Equal(h.Url + "/files/info.html", Web("back", "menu", "tap menuInformation"));
        }

        [Fact]
        public void J21PushTokenReachesTheServerAndAnAcuityUpdateFetchesTheAppointment()
        {
            using var h = Patient(out var me);
            // Six seconds give the app time to get a push token and send it to the server.
            h.Do("wait 6");
            Assert.StartsWith("push-", StaticData.pushToken);
            Assert.Equal(StaticData.pushToken, User(h, me).GetProperty("pushToken").GetString());
            // The debug endpoint creates an appointment with a phone number and a form field 77
            // value, and returns its id.
            var id = h.Http.PostAsJsonAsync("/_debug/appointment", new { email = Email, phone = "+447700900123", datetime = DateTimeOffset.UtcNow.AddDays(3),
                forms = new[] { new { name = "Personal Information", values = new[] { new { fieldId = 77, value = "AB123456" } } } } }).Result.Content.ReadAsStringAsync().Result;
            // An AcuityUpdate push carrying that id makes the app fetch the appointment, after
            // which BOOKINGS also passes the URL-encoded phone and the form value.
            var s = h.Do("push type=AcuityUpdate data_body=" + id, "tap BOOKINGS");
            Assert.Contains("email=pat%40x.example&phone=%2B447700900123&field:77=AB123456", s);
        }
    }
}
