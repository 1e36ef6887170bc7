/*
 * Drives the patient's self-test and kit-ordering screens on the phone against the in-process
 * backend, then checks what the phone shows and what the server and blob storage hold afterwards.
 * Each test builds its own Harness, registers a patient over HTTP and logs in through the UI. From
 * there it sends text commands through Harness.Do and searches the last screen dump it returns
 * with Contains. Sms reads the verification code the backend recorded for a number, and Image
 * writes PNG files into the harness's data folder for the phone's photo and scan commands. One
 * test points the app's API address at a local listener that answers 500, to count how many
 * requests reach it.
 */
using System.Net.Http.Json;
using SkiaSharp;
using Xunit;
using ZXing;

namespace bridaNia.Tests
{
    /// <summary>J15 self-test and J16 kit ordering, from the dashboard's self-test button.</summary>
    public class SelfTestTests
    {
        /// <summary>Registers a patient on the server and logs in on the phone: the patient dashboard.</summary>
        static string LogIn(Harness h, string platform)
        {
            // The patient is created straight through the backend's User route, so the phone only
            // has to log in; the test reads its verification code from the server under this same
            // international mobile number.
            var user = new { email = "ada@example.com", pwd = "Patient123!", name = "Ada", surname = "Lovelace", gender = "Female",
                dateOfBirth = "1990-03-07T00:00:00Z", mobileNumber = "+447700900123", region = "UK" };
            h.Http.PostAsJsonAsync("/api/v2/User", user).Result.EnsureSuccessStatusCode();
            // Start puts the app's static fields back to their first values and opens it with the
            // harness's data folder and API address, so Start must come after registration and
            // before any UI command.
            h.Start(platform);
            return h.Do("tap LOGIN", "type entryLoginEmail ada@example.com", "type entryLoginPassword Patient123!", "tap btnLoginUser");
        }

        /// <summary>
        /// Reads the last code the backend recorded for a number from its debug route. The number
        /// is percent-encoded, so the leading + reaches the route as a literal character.
        /// </summary>
        string Sms(Harness h, string number) => h.Http.GetStringAsync("/_debug/sms/" + Uri.EscapeDataString(number)).Result;

        /// <summary>A PNG file: a CODE_128 barcode of text, or a plain grey picture.</summary>
        static string Image(Harness h, string text = null)
        {
            // The file name is the barcode text, or "photo" for the grey picture, so each Image(h)
            // call overwrites photo.png; the upload check later finds photo.png and test.png by
            // these names.
            var path = Path.Combine(h.DataDirectory, (text ?? "photo") + ".png");
            SKBitmap bitmap;
            if (text == null)
            {
                // A 64x64 grey square holds no barcode. It serves both as an ordinary camera photo
                // and as the picture that makes the barcode assistant offer TRY AGAIN.
                bitmap = new SKBitmap(64, 64);
                bitmap.Erase(SKColors.Gray);
            }
            else
            {
                // ZXing renders the text as raw pixel bytes at 400x120 with a 10-pixel margin, not
                // as a bitmap, so the bytes are copied into a SkiaSharp bitmap below.
                var p = new BarcodeWriterPixelData { Format = BarcodeFormat.CODE_128, Options = { Width = 400, Height = 120, Margin = 10 } }.Write(text);
                bitmap = new SKBitmap(new SKImageInfo(p.Width, p.Height, SKColorType.Bgra8888));
                // Bgra8888 also uses four bytes per pixel, so copying Pixels.Length bytes fills
                // the bitmap's Width x Height buffer from its start.
                System.Runtime.InteropServices.Marshal.Copy(p.Pixels, 0, bitmap.GetPixels(), p.Pixels.Length);
            }
            // Both the bitmap and the file are disposed once the PNG is written, so the file is
            // complete before the phone reads it.
            using (bitmap)
            using (var file = File.Create(path))
                bitmap.Encode(file, SKEncodedImageFormat.Png, 100);
            return path;
        }

        [Fact]
        public void SelfTestFromOrderNumberToSubmittedResult()
        {
            using var h = new Harness();
            Assert.Contains("START SELF-TEST", LogIn(h, "Android"));
            // Picks the first profile row and enters a well-formed order number as seven digits
            // and four letters.
            h.Do("tap ButtonTesting", "row lvProfiles 1", "type maskedOrderNumberNum 1234567", "type maskedOrderNumberAlpha abcd");
            var s = h.Do("tap BtnConfirmOrderNumber", "type entryStreetAndroid 1 Analytical Row", "type entryCityAndroid London",
                "type entryPostalCodeAndroid N1 9GU", "type entryMobileNumberAndroid 07700900123", "tap btnContinueAndroid");
            // The address fields carry an Android suffix; the iOS test types into the fields with
            // an iOS suffix instead.
            Assert.Contains("MOBILE NUMBER VERIFICATION", s);
            // The code the server "sent"; then the order's unused barcode is found for the patient without a scan.
            s = h.Do("type maskedCode2FA " + Sms(h, "+447700900123"));
            // Entering the right code skips the cassette scan and goes straight to the control
            // line photo, because this order already has an unused barcode on the server.
            Assert.Contains("CONTROL LINE PHOTO", s);
            // The control line photo is the grey picture, and the test result photo is a barcode
            // of "test", giving photo.png and test.png for the byte comparison below.
            h.Do("tap PHOTOGRAPH CONTROL LINE", "photo " + Image(h), "wait 6", "tap TAKE PHOTOGRAPH", "photo " + Image(h, "test"));
            s = h.Do("tap TestNegative.png", "tap BtnConfirmSelection", "tap imgBtnSubmitTest.png");
            // Uploads finish in the background, so the phone's clock runs in 5-second steps, at
            // most 60 of them (300 seconds), until the completion text appears.
            for (int i = 0; i < 60 && !s.Contains("UPLOADS COMPLETED"); i++) s = h.Do("wait 5");
            Assert.Contains("UPLOADS COMPLETED!", s);
            // The submitted test holds the photos' URLs in storage.
            var test = System.Text.Json.JsonDocument.Parse(h.Http.GetStringAsync("/_debug/selftests").Result).RootElement[0];
            // Pairs the control photo's URL with photo.png and the result image's URL with
            // test.png.
            foreach (var (url, photo) in new[] { (test.GetProperty("controlUrl"), "photo"), (test.GetProperty("data").GetProperty("imageUrl"), "test") })
            {
                Assert.StartsWith(Azurite.Url + "/devstoreaccount1/testimage/", url.GetString());
                // Downloading each URL must return exactly the bytes of the file the phone was
                // given.
                Assert.Equal(File.ReadAllBytes(Path.Combine(h.DataDirectory, photo + ".png")), h.Http.GetByteArrayAsync(url.GetString()).Result);
            }
            // After the upload dialog is closed, the result popup shows NEGATIVE, matching the
            // TestNegative choice made before submitting.
            s = h.Do("tap BtnUploadOk", "wait 2");
            Assert.Contains("# TestNotificationPopup", s);
            Assert.Contains("NEGATIVE", s);
            Assert.Contains("START SELF-TEST", h.Do("tap ButtonClose"));
        }

        [Fact]
        public void OrderNumberDetailsCodeAndResumeRules()
        {
            using var h = new Harness();
            LogIn(h, "iOS");
            // Five digits and two letters fail the format check on the phone, which shows a
            // loading message instead of contacting the server.
            h.Do("tap ButtonTesting", "row lvProfiles 1", "type maskedOrderNumberNum 12345", "type maskedOrderNumberAlpha AB", "tap BtnConfirmOrderNumber");
            Assert.Contains("[loading] Please enter a valid order number", h.Phone.Told);
            // A well-formed number that the server does not know leads to ORDER NUMBER INCORRECT.
            var s = h.Do("type maskedOrderNumberNum 9999999", "type maskedOrderNumberAlpha ZZZZ", "tap BtnConfirmOrderNumber");
            Assert.Contains("ORDER NUMBER INCORRECT", s);
            // A travel order: passport and ethnicity are asked for, then the travel extras after the code.
            s = h.Do("tap BtnTryAgain", "type maskedOrderNumberNum 7654321", "type maskedOrderNumberAlpha WXYZ", "tap BtnConfirmOrderNumber",
                "type entryStreetiOS 2 Engine Lane", "type entryCityiOS Dublin", "type entryPostalCodeiOS D02 X285", "tap CONTINUE");
            Assert.Contains("Please supply your passport number", s);
            h.Do("type entryPassportiOS P7654321", "pick ethnicityPickeriOS WHITE IRISH", "tap btnCountrySelectiOS", "tap Ireland", "type entryMobileNumberiOS 0871234567");
            h.Do("tap CONTINUE");
            var code = Sms(h, "+353871234567");
            // Sends a code certain to differ from the one recorded: 1111 when the real code is
            // 0000, and 0000 otherwise.
            s = h.Do("type maskedCode2FA " + (code == "0000" ? "1111" : "0000"));
            Assert.Contains("\"Dublin\"  #entryCityiOS", s); // a wrong code goes back to the details, as typed
            // The ethnicity is picked again before continuing, and a fresh code is read, because
            // continuing a second time goes through verification again.
            s = h.Do("pick ethnicityPickeriOS WHITE IRISH", "tap CONTINUE", "type maskedCode2FA " + Sms(h, "+353871234567"));
            Assert.Contains("ADDITIONAL DETAILS", s);
            s = h.Do("pick vaccinationPickeriOS DoubleVaccinated", "tap CONTINUE");
            Assert.Contains("Scan  (InProgress)", s);
            // This order has no barcode on record: the cassette is scanned, and a used or malformed one is refused.
            s = h.Do("tap SCAN CASSETTE QR CODE", "scan " + Image(h, "XYZ123"));
            // The scan is checked against the failure message the phone showed, not against the
            // screen.
            Assert.Contains("[loading] Barcode Validation Failed", h.Phone.Told);
            // The barcode assistant uploads its photo and the server reads it: a grey photo offers TRY AGAIN, a barcode goes on.
            s = h.Do("tap HAVING TROUBLE SCANNING?  TAP HERE FOR ASSISTANCE", "tap TAKE PHOTOGRAPH", "photo " + Image(h));
            // The grey photo is uploaded and no barcode is read from it, so a retry button
            // appears.
            Assert.Contains("#btnTryAgain", s);
            s = h.Do("tap TRY AGAIN", "photo " + Image(h, "COV555000111"));
            Assert.Contains("CONTROL LINE PHOTO", s);
            // Leaving and reopening resumes at the stored step; cancelling removes it.
            Assert.Contains("RESUME SELF-TEST", h.Do("back"));
            Assert.Contains("CONTROL LINE PHOTO", h.Do("tap RESUME SELF-TEST"));
            h.Do("back", "tap CANCEL TEST");
            // Cancelling needs a confirmation; answering it clears the stored step, and the
            // dashboard shows START again.
            Assert.Contains("START SELF-TEST", h.Do("answer Yes, Cancel"));
        }

        [Fact]
        public void OrderingKitsGivesAnOrderTheOrderStepAccepts()
        {
            using var h = new Harness();
            LogIn(h, "Android");
            // The lower-case location code is accepted here; "HOMEKI" is refused in the rules
            // test.
            h.Do("tap ButtonTesting", "row lvProfiles 1", "tap DON'T HAVE AN ORDER NUMBER?  CONTINUE HERE", "type maskedCode homkit", "tap BtnGeneralTesting.png");
            h.Do("pick inputQuantity 3", "type entryPhone 07700900123", "type entryAddress1 1 Analytical Row", "type entryCity London",
                "type entryPostalCode N1 9GU", "pick listCountry United Kingdom");
            var s = h.Do("tap PLACE ORDER");
            Assert.Contains("ORDER SUCCESSFUL", s);
            // "ORDER REF - " is 12 characters long, so the 11 characters after it are the
            // reference: seven digits and then four letters, split at 7 below for the two
            // order-number fields.
            var order = s.Split('\n').First(l => l.StartsWith("ORDER REF - ")).Substring(12, 11);
            s = h.Do("tap BtnOk", "tap ButtonTesting", "row lvProfiles 1", "type maskedOrderNumberNum " + order.Substring(0, 7),
                "type maskedOrderNumberAlpha " + order.Substring(7), "tap BtnConfirmOrderNumber");
            // The order just placed is accepted by the order-number step, which then moves on to
            // the details page.
            Assert.Contains("CONFIRM YOUR DETAILS", s);
        }

        [Fact]
        public void ATestOrOrderTheServerFailsIsSentOnce()
        {
            using var h = new Harness();
            h.Start();
            // Binding to port 0 makes the system choose a free port. The listener is stopped after
            // its port is read, so the HttpListener can claim it.
            var port = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            port.Start();
            using var failing = new System.Net.HttpListener { Prefixes = { "http://127.0.0.1:" + ((System.Net.IPEndPoint)port.LocalEndpoint).Port + "/" } };
            port.Stop();
            failing.Start();
            int requests = 0;
            // Every request gets a 500 and is counted. The loop runs in the background for the
            // rest of the test.
            Task.Run(async () => { while (true) { var c = await failing.GetContextAsync(); requests++; c.Response.StatusCode = 500; c.Response.Close(); } });
            // This overrides the API address that Start set. Harness.Start restores the first
            // values, so the change lasts only until the next Start.
            Constants.ApiUrl = failing.Prefixes.Single();
            var submitted = h.Phone.OnMain(() => Services.ApiService.SubmitAndImportTest(new Api.Models.SelfTest()));
            var ordered = h.Phone.OnMain(() => Services.ApiService.CreateOrder(new Api.Models.CreateOrderData()));
            // At most ten 1-second waits give the phone's main loop time to finish both calls.
            for (int i = 0; i < 10 && !(submitted.IsCompleted && ordered.IsCompleted); i++) h.Do("wait 1");
            Assert.False(submitted.Result);
            Assert.False(ordered.Result.Success);
            // One request for each call shows that a server failure is reported as a failure
            // without being sent again.
            Assert.Equal(2, requests);
        }

        [Fact]
        public void KitOrderRules()
        {
            using var h = new Harness();
            LogIn(h, "Android");
            h.Do("tap ButtonTesting", "row lvProfiles 1", "tap DON'T HAVE AN ORDER NUMBER?  CONTINUE HERE", "type maskedCode HOMEKI");
            // HOMEKI is one letter off a valid code and is refused with a loading message.
            Assert.Contains("[loading] Invalid code, please try again", h.Phone.Told);
            // The home-kit location: shipping fields, countries from the server, at most its 10 kits.
            var s = h.Do("type maskedCode HOMKIT", "tap BtnTravel.png", "pick inputQuantity 50", "tap PLACE ORDER");
            // Asking for 50 kits leaves the stepper at 10, the largest quantity this location
            // allows, with its range shown as 1 to 10.
            Assert.Contains("[stepper] 10 (1 to 10)", s);
            Assert.Contains("South Africa", s);
            // The order is placed with no phone number or address, so the form reports the missing
            // fields and no order is created.
            Assert.Contains("Please complete all required fields", s);
            Assert.DoesNotContain("ORDER SUCCESSFUL", s);
            // A location that needs no order number leads to the test itself.
            s = h.Do("back", "tap ButtonTesting", "row lvProfiles 1", "tap DON'T HAVE AN ORDER NUMBER?  CONTINUE HERE", "type maskedCode nwoffc", "tap BtnBiz.png");
            Assert.Contains("CONFIRM YOUR DETAILS", s);
        }
    }
}
