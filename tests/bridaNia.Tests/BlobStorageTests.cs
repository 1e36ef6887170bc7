/*
 * Runs the app's three blob helpers against Azurite and checks that each upload's URL lies in the
 * expected container and reads back byte for byte. It also checks that the doctor dashboard
 * downloads an uploaded avatar and that the backend OCR route reads a barcode from storage.
 * BarcodePhoto makes a real Code 128 PNG, so the OCR route has something to decode. Start fails
 * the test when Azurite is missing, and Login puts a bearer token on h.Http for later calls.
 */
using System.Net.Http.Json;
using bridaNia.Helpers;
using SkiaSharp;
using Xamarin.Forms;
using Xunit;
using ZXing;

namespace bridaNia.Tests
{
    /// <summary>The app's blob helpers against Azurite, as the phone points them at it (profile images J9, scripts J20, self-test photos J15).</summary>
    public class BlobStorageTests
    {
        /// <summary>A PNG photo of a Code 128 barcode.</summary>
        static string BarcodePhoto(string text)
        {
            // Renders the text as a 400 by 120 pixel barcode with a 20 pixel margin.
            var pixels = new BarcodeWriterPixelData { Format = BarcodeFormat.CODE_128, Options = { Width = 400, Height = 120, Margin = 20 } }.Write(text);
            using var bmp = new SKBitmap(new SKImageInfo(pixels.Width, pixels.Height, SKColorType.Bgra8888));
            // Copies the writer's raw pixels straight into a bitmap of the same size and four
            // bytes per pixel, and Pixels.Length sets how many bytes are copied.
            System.Runtime.InteropServices.Marshal.Copy(pixels.Pixels, 0, bmp.GetPixels(), pixels.Pixels.Length);
            // A new temp folder on every call keeps the fixed file name "photo.png" from
            // colliding.
            var path = Path.Combine(Directory.CreateTempSubdirectory("bridaNia-photo").FullName, "photo.png");
            using (var file = File.Create(path)) bmp.Encode(SKEncodedImageFormat.Png, 100).SaveTo(file);
            return path;
        }

        static Harness Start()
        {
            // A missing Azurite fails the test with this message, because Azurite.Url is null when
            // Azurite isn't installed.
            Assert.True(Azurite.Url != null, "Azurite is not installed: npm ci in stubs/Azurite");
            var h = new Harness();
            h.Start();
            return h;
        }

        /// <summary>Logs the seeded doctor in on h.Http; returns the doctor's uuid.</summary>
        static async Task<string> Login(Harness h)
        {
            var login = await h.Http.PostAsJsonAsync("/api/v2/User/Login", new { email = "doctor@bridania.example", pwd = "Doctor123!" });
            var user = await login.Content.ReadFromJsonAsync<System.Text.Json.JsonElement>();
            // Every later request on h.Http carries the doctor's access token.
            h.Http.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", user.GetProperty("accessToken").GetString());
            return user.GetProperty("uuid").GetString();
        }

        [Fact]
        public async Task UploadsLandInStorageAndReadBackByTheirUrl()
        {
            // The phone must be started even though the helpers are called directly, because
            // Harness.Start hands Azurite's URL to the phone, and that points the helpers at
            // Azurite.
            using var h = Start();
            var photo = BarcodePhoto("COV100000001");
            var bytes = File.ReadAllBytes(photo);
            // A separate client with no base address or token reads the blobs back by their
            // absolute URLs.
            using var web = new HttpClient();

            var avatar = await new AzureProfileStorage().UploadImage(photo);
            Assert.StartsWith(Azurite.Url + "/devstoreaccount1/profile/", avatar);
            Assert.Equal(bytes, await web.GetByteArrayAsync(avatar));
            Assert.True(await new AzureProfileStorage().DownloadProfileImageToFile(avatar, "uuid"));
            // The download lands in the local application data folder under the blob's file name.
            var local = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Path.GetFileName(avatar));
            Assert.Equal(bytes, File.ReadAllBytes(local));
            File.Delete(local);

            var script = await new AzureScriptStorage().UploadImage(photo);
            Assert.StartsWith(Azurite.Url + "/devstoreaccount1/scripts/", script);
            Assert.Equal(bytes, await web.GetByteArrayAsync(script));

            var storage = new AzureSelfTestStorage();
            // Checks the file upload and the byte-array upload in the same way.
            foreach (var url in new[] { await storage.UploadImage(photo), await storage.UploadByteArrayImage(bytes) })
            {
                Assert.StartsWith(Azurite.Url + "/devstoreaccount1/testimage/", url);
                Assert.Equal(bytes, await web.GetByteArrayAsync(url));
            }
            // A missing file or no bytes is a failed upload: "".
            Assert.Equal("", await storage.UploadImage(photo + ".missing"));
            Assert.Equal("", await storage.UploadByteArrayImage(null));
        }

        [Fact]
        public async Task DoctorDashboardDownloadsTheUploadedAvatar()
        {
            using var h = Start();
            var photo = BarcodePhoto("avatar");
            var avatar = await new AzureProfileStorage().UploadImage(photo);
            var doctor = await Login(h);
            Assert.True((await h.Http.PostAsJsonAsync("/api/v2/User/Avatar", new { uuid = doctor, avatar })).IsSuccessStatusCode);
            var local = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Path.GetFileName(avatar));
            // The file is absent before login, so its later presence comes from the dashboard's
            // download.
            Assert.False(File.Exists(local));
            Assert.Contains("# DrDashboardPage", h.Do("tap LOGIN", "type entryLoginEmail doctor@bridania.example", "type entryLoginPassword Doctor123!", "tap btnLoginUser"));
            // The dashboard refreshes the user without waiting; it shows the avatar once downloaded, from the phone's data folder.
            Assert.StartsWith(h.DataDirectory, local);
            // Sends up to twenty "wait 1" commands until the avatar image appears on screen.
            for (int i = 0; i < 20 && !h.Phone.Screen().Contains("[image] " + local + "  #circleImageAvatar"); i++) h.Do("wait 1");
            Assert.Contains("[image] " + local + "  #circleImageAvatar", h.Phone.Screen());
            Assert.Equal(File.ReadAllBytes(photo), File.ReadAllBytes(local));
            File.Delete(local);
        }

        [Fact]
        public async Task OcrRouteReadsTheBarcodePhotoFromStorage()
        {
            using var h = Start();
            var url = await new AzureSelfTestStorage().UploadImage(BarcodePhoto("COV100000001"));
            await Login(h);
            // The barcode assistant appends a fixed read SAS (Component_ScanBarcode) that storage refuses.
            const string sas = "?sp=r&st=2021-08-17T10:49:14Z&se=2031-08-17T18:49:14Z&spr=https&sv=2020-08-04&sr=c&sig=<SAS_SIGNATURE>";
            // Posts a blob URL to the OCR route and returns the response body as text.
            async Task<string> Ocr(string u) => await (await h.Http.PostAsJsonAsync("/api/v2/Vision/Ocr", new { url = u })).Content.ReadAsStringAsync();
            Assert.Equal("COV100000001", await Ocr(url + sas));
            // A URL naming a blob that was never uploaded gives an empty result.
            Assert.Equal("", await Ocr(url.Replace(".png", "-none.png") + sas));
        }
    }
}
