/*
 * Plays one side of each video consultation on the phone and the other through direct calls to the
 * backend's v2 routes, the way the other app would. Call builds each request: it chooses POST when
 * a body is given or requested, adds the bearer token, and fails the test on any non-success
 * status. It reads the JSON reply with the same serializer options it writes with. Both apps learn
 * of each other's changes by polling, so WaitFor runs the phone's clock one second at a time until
 * the change shows. IncomingCallAnswered sets up a patient's call that the doctor has answered on
 * the phone, the shared start of the J19 and J20 tests.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using bridaNia.Api.Models;
using Xunit;

namespace bridaNia.Tests
{
    /// <summary>J17-J20: the patient's video consultation and the doctor's jobs. One side runs on the phone,
    /// the other talks to the server as its app would.</summary>
    public class VideoConsultationTests
    {
        /// <summary>
        /// Uses the default System.Text.Json options of Refit's serializer for both writing and
        /// reading, so requests and replies are shaped the way that serializer shapes them.
        /// </summary>
        static readonly JsonSerializerOptions Json = Refit.SystemTextJsonContentSerializer.GetDefaultJsonSerializerOptions();
        /// <summary>
        /// A setting passed to Harness.Start for the patient tests that reach the video
        /// consultation screens.
        /// </summary>
        static readonly (string, string) Gp = ("GP_Functionality_Enabled_For_Build", "True");

        static T Call<T>(Harness h, string route, string token = null, object body = null, bool post = false)
        {
            // A body or the post flag makes the request a POST; FindDoctorViaRefCode uses post:
            // true with no body. Everything else is a GET.
            var request = new HttpRequestMessage(post || body != null ? HttpMethod.Post : HttpMethod.Get, "/api/v2/" + route);
            if (token != null) request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            // Serializing with the body's runtime type keeps every property of the object that was
            // passed in.
            if (body != null) request.Content = JsonContent.Create(body, body.GetType(), options: Json);
            var response = h.Http.Send(request);
            // Any status outside 2xx throws here, so a rejected server call fails the test at the
            // point of the call.
            response.EnsureSuccessStatusCode();
            return JsonSerializer.Deserialize<T>(response.Content.ReadAsStream(), Json);
        }

        static User Login(Harness h, string email, string pwd) => Call<User>(h, "User/Login", body: new DtoLoginRequest { Email = email, Pwd = pwd });

        static User Doctor(Harness h) => Login(h, "doctor@bridania.example", "Doctor123!");

        static User Patient(Harness h)
        {
            // Registers the patient and then logs in, because the registration reply is not used
            // for the access token. The time of birth is dropped on screen, which shows only
            // 1990-05-04.
            Call<User>(h, "User", body: new User { Email = "pat@example.com", Pwd = "Patient1!", Name = "Pat", Surname = "Ient", Gender = "Male",
                DateOfBirth = new DateTime(1990, 5, 4, 11, 59, 59), Region = "SA" });
            return Login(h, "pat@example.com", "Patient1!");
        }

        static string LogIn(Harness h, string email, string pwd) =>
            h.Do("tap LOGIN", "type entryLoginEmail " + email, "type entryLoginPassword " + pwd, "tap btnLoginUser");

        static Consultation Get(Harness h, string token, string ucid) => Call<Consultation>(h, "Consultation/" + ucid, token);

        /// <summary>
        /// The status goes into the query string by its enum name, for example
        /// status=PatientHasJoined. The request is a GET because there is no body, and the returned
        /// consultation is ignored.
        /// </summary>
        static void SetStatus(Harness h, string token, string ucid, ConsultationStatus status) =>
            Call<Consultation>(h, $"Consultation/{ucid}/SetStatus?status={status}", token);

        /// <summary>
        /// Searches every message the phone has shown so far, by substring, not only the current
        /// screen.
        /// </summary>
        static bool Told(Harness h, string text) => h.Phone.Told.Any(t => t.Contains(text));

        /// <summary>A 1x1 PNG, the camera's photo of a script.</summary>
        static string Photo(Harness h)
        {
            var photo = Path.Combine(h.DataDirectory, "note.png");
            File.WriteAllBytes(photo, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4//8/AAX+Av4N70a4AAAAAElFTkSuQmCC"));
            return photo;
        }

        /// <summary>Lets the phone's timers run a second at a time until the other side's change shows (the apps poll).</summary>
        static string WaitFor(Harness h, Func<string, bool> shown, int seconds = 25)
        {
            var screen = h.Do("wait 1");
            // Makes at least one 1-second wait and at most the given number (25 by default). It
            // returns the last screen even when the condition never held, so the caller's
            // assertion reports that screen.
            for (int i = 1; i < seconds && !shown(screen); i++) screen = h.Do("wait 1");
            return screen;
        }

        /// <summary>The patient (through the server) calls the doctor on the phone, who answers; the patient joins.</summary>
        static (User Patient, Consultation Call) IncomingCallAnswered(Harness h)
        {
            var patient = Patient(h);
            // The patient looks the doctor up by referral code with a body-less POST; the returned
            // Doctor is sent inside the new consultation.
            var doctor = Call<Doctor>(h, "User/FindDoctorViaRefCode/TM4K7Q", patient.AccessToken, post: true);
            // The patient's side creates the call in the Initiated state with a fixed session id,
            // which the phone's video log must name later.
            var call = Call<Consultation>(h, "Consultation", patient.AccessToken, new Consultation
            {
                Doctor = doctor, StatedReason = "SORE THROAT", SessionID = "session-1", Type = ConsultationType.Now, ConsultationStatus = ConsultationStatus.Initiated,
                Patient = new SubProfile { UUID = patient.UUID, Name = patient.Name, Surname = patient.Surname, Gender = patient.Gender, DateOfBirth = patient.DateOfBirth },
            });
            // The phone runs the doctor's app here, so no GP setting is passed; the incoming call
            // reaches it by polling after login.
            h.Start();
            LogIn(h, "doctor@bridania.example", "Doctor123!");
            var screen = WaitFor(h, s => s.Contains("[button] ANSWER"));
            Assert.Contains("INCOMING CALL\nPat\nIent\nMale  #lblGender\n1990-05-04  #lblDOB\nSORE THROAT", screen);
            Assert.Contains("# Component_VideoCallPageDoctor, modal", screen = h.Do("tap ANSWER"));
            Assert.Contains("PAT IENT  #lblPatient", screen);
            Assert.True(Told(h, "[video] session session-1 started"));
            // the patient's app waits for DoctorAccepted, then joins
            Assert.Equal(ConsultationStatus.DoctorAccepted, Get(h, patient.AccessToken, call.UCID).ConsultationStatus);
            SetStatus(h, patient.AccessToken, call.UCID, ConsultationStatus.PatientHasJoined);
            return (patient, call);
        }

        [Fact]
        public void J17_PatientCallsTheDoctorAndSeesTheCompletedConsultation()
        {
            using var h = new Harness();
            var doctor = Doctor(h);
            // The doctor is set Online first, so the listing shows AVAILABLE NOW and btnStart can
            // be tapped; the other J17 test shows the offline and busy cases.
            Call<bool>(h, $"User/{doctor.UUID}/setstatus?status=Online", doctor.AccessToken);
            var patient = Patient(h);
            h.Start("Android", Gp);
            LogIn(h, "pat@example.com", "Patient1!");
            h.Do("tap VIDEO CONSULTATION", "pick reasonPicker COUGH", "tap CONTINUE", "tap imgAddMenuDoctor.png");
            Assert.Contains("DR  | THANDI | MOKOENA | MBChB (UCT) | AVAILABLE NOW", h.Do("type maskedCode TM4K7Q"));
            var screen = h.Do("tap btnStart");
            Assert.Contains("DR THANDI MOKOENA  #lblDoctor", screen);
            Assert.Contains("Initiating Call", screen);

            // The doctor's side finds the patient's request by polling its incoming route, which
            // returns the consultation in the Requesting state with a session id.
            var call = Call<Consultation>(h, "Consultation/incoming/" + doctor.UUID, doctor.AccessToken);
            Assert.Equal(("COUGH", "Pat", ConsultationStatus.Requesting), (call.StatedReason, call.Patient.Name, call.ConsultationStatus));
            Assert.False(string.IsNullOrEmpty(call.SessionID));

            // Once the doctor accepts, the patient's phone starts the video session and reports
            // PatientHasJoined, which is checked against the server.
            SetStatus(h, doctor.AccessToken, call.UCID, ConsultationStatus.DoctorAcceptedCallRequest);
            WaitFor(h, s => Told(h, "[video] session " + call.SessionID + " started"));
            Assert.True(Told(h, "[video] session " + call.SessionID + " started"));
            Assert.Equal(ConsultationStatus.PatientHasJoined, Get(h, doctor.AccessToken, call.UCID).ConsultationStatus);

            // the doctor ends the call: the patient's call page closes
            SetStatus(h, doctor.AccessToken, call.UCID, ConsultationStatus.Completed);
            Assert.Contains("# DashboardPageV3", WaitFor(h, s => s.Contains("# DashboardPageV3")));
            Assert.True(Told(h, "[video] session " + call.SessionID + " ended"));

            // the doctor's app uploads the script with its storage helper (J20) and adds it
            var script = new bridaNia.Helpers.AzureScriptStorage().UploadImage(Photo(h)).Result;
            Call<Consultation>(h, "Consultation/AddDocument/" + call.UCID, doctor.AccessToken,
                new Document { UDID = "document_1", Type = DocumentType.Script, UCID = call.UCID, Url = script, DtUtcCreated = DateTimeOffset.Now });
            // Finishing with amount 300 and currency ZAR is shown on the phone as "ZAR 300.00",
            // together with the invoice id the server returns here.
            var finished = Call<Consultation>(h, $"Consultation/{call.UCID}/SetStatusAmountAndCurrency?status=DoctorFinished&amount=300&currency=ZAR", doctor.AccessToken);
            screen = WaitFor(h, s => s.Contains("popup"));
            Assert.Contains("# ConsultationCompletedPopup, popup", screen);
            Assert.Contains("COUGH  #lblCompleteConsultationReason\nCONSULTATION FEE\nZAR 300.00  #lblCost\nInvoice: " + finished.InvoiceID, screen);
            // Showing the completed popup moves the consultation to Acknowledged on the server.
            Assert.Equal(ConsultationStatus.Acknowledged, Get(h, patient.AccessToken, call.UCID).ConsultationStatus);
            // VIEW SCRIPT shows the script from storage
            var shown = h.Do("tap VIEW SCRIPT");
            Assert.Contains("# ImageViewerPopup, popup", shown);
            Assert.Contains("[image] " + script + "  #imageControl", shown);
            // The bytes downloaded from the script's URL are compared with a fresh copy of the
            // same photo file.
            Assert.Equal(File.ReadAllBytes(Photo(h)), new HttpClient().GetByteArrayAsync(script).Result);
        }

        [Fact]
        public void J17_ReasonFindFollowAndOnlyAnAvailableDoctorCanBeCalled()
        {
            using var h = new Harness();
            var doctor = Doctor(h);
            Patient(h);
            h.Start("Android", Gp);
            LogIn(h, "pat@example.com", "Patient1!");
            Assert.DoesNotContain("Select a reason", h.Do("tap VIDEO CONSULTATION"));
            // Continuing without a reason keeps the patient on the page and shows the prompt.
            Assert.Contains("Select a reason for your consultation", h.Do("tap CONTINUE"));
            h.Do("pick reasonPicker COLD", "tap CONTINUE", "tap imgAddMenuDoctor.png");

            h.Do("type maskedCode ZZZ999");
            Assert.True(Told(h, "[loading] Doctor not found, please check your code and try again"));
            // the code is sent as typed
            var screen = h.Do("type maskedCode tm4k7q");
            Assert.True(Told(h, "[loading] Doctor added"));
            Assert.Contains("MOKOENA | MBChB (UCT) | OFFLINE", screen);
            // While the doctor is offline, btnStart takes no input, and the tap throws
            // PhoneInputException.
            Assert.Throws<PhoneStandIn.PhoneInputException>(() => h.Do("tap btnStart"));
            h.Do("tap imgAddMenuDoctor.png", "type maskedCode TM4K7Q");
            // Adding a doctor who is already followed is refused with its own message.
            Assert.True(Told(h, "[loading] You are already following this Doctor"));
            h.Do("tap ButtonClose");

            Call<bool>(h, $"User/{doctor.UUID}/setstatus?status=Busy", doctor.AccessToken);
            // Reopening the listing shows the doctor's new status; Busy still blocks starting a
            // call, and Online allows it.
            Assert.Contains("| BUSY", h.Do("tap imgBackConsultation.png", "tap CONTINUE"));
            Assert.Throws<PhoneStandIn.PhoneInputException>(() => h.Do("tap btnStart"));
            Call<bool>(h, $"User/{doctor.UUID}/setstatus?status=Online", doctor.AccessToken);
            Assert.Contains("| AVAILABLE NOW", h.Do("tap imgBackConsultation.png", "tap CONTINUE"));
            Assert.Contains("#lblDoctor", h.Do("tap btnStart"));
        }

        [Fact]
        public void J18_DoctorDashboardStatusAndPaidFilter()
        {
            using var h = new Harness();
            var doctorUser = Doctor(h);
            var doctor = Call<Doctor>(h, "User/FindDoctorViaRefCode/TM4K7Q", doctorUser.AccessToken, post: true);
            var patient = Patient(h);
            // Makes two finished consultations: one with a fee of 150 and one free, to test the
            // dashboard's paid filter.
            foreach (var (reason, amount) in new[] { ("COLD", 150), ("SICK NOTE", 0) })
            {
                var c = Call<Consultation>(h, "Consultation", patient.AccessToken, new Consultation { Doctor = doctor, StatedReason = reason,
                    Patient = new SubProfile { UUID = patient.UUID, Name = patient.Name, Surname = patient.Surname } });
                Call<Consultation>(h, $"Consultation/{c.UCID}/SetStatusAmountAndCurrency?status=DoctorFinished&amount={amount}&currency=ZAR", doctorUser.AccessToken);
            }
            h.Start();
            var screen = LogIn(h, "doctor@bridania.example", "Doctor123!");
            // The doctor starts out Offline, and the dashboard lists both finished consultations.
            Assert.Contains("Dr Thandi Mokoena  #lblName\nCODE - TM4K7Q  #lblInviteCode\n[button] OFFLINE  #btnOffline", screen);
            Assert.Contains("[list] 2 rows", screen);

            // Each tap on the status button changes the doctor's status on the server, which is
            // checked through the User route.
            Assert.Contains("[button] ONLINE  #btnOnline", h.Do("tap OFFLINE"));
            Assert.Equal(OnlineStatus.Online, Call<User>(h, "User/" + doctor.UUID, doctorUser.AccessToken).CurrentStatus);
            Assert.Contains("[button] OFFLINE", h.Do("tap ONLINE"));
            Assert.Equal(OnlineStatus.Offline, Call<User>(h, "User/" + doctor.UUID, doctorUser.AccessToken).CurrentStatus);

            // The filter button cycles ALL, PAID, UNPAID and back to ALL. The free consultation
            // counts as paid and shows NO CHARGE, while the 150 fee shows as unpaid.
            screen = h.Do("tap btnFilter");
            Assert.Contains("[button] PAID  #btnFilter\n[list] 1 rows", screen);
            Assert.Contains("NO CHARGE", screen);
            screen = h.Do("tap btnFilter");
            Assert.Contains("[button] UNPAID  #btnFilter\n[list] 1 rows", screen);
            Assert.Contains("| UNPAID | ZAR  | 150 |", screen);
            Assert.Contains("[button] ALL  #btnFilter\n[list] 2 rows", h.Do("tap btnFilter"));
        }

        [Fact]
        public void J19_DoctorAnswersAndThePatientEndsTheCall()
        {
            using var h = new Harness();
            var (patient, call) = IncomingCallAnswered(h);
            // Ending from the patient's side takes the doctor's phone back to the dashboard with
            // the completion form for this call.
            SetStatus(h, patient.AccessToken, call.UCID, ConsultationStatus.Ended);
            var screen = WaitFor(h, s => s.Contains("COMPLETE CONSULTATION"));
            Assert.Contains("# DrDashboardPage", screen);
            Assert.Contains("COMPLETE CONSULTATION\nPat\nIent\nSORE THROAT", screen);
            Assert.True(Told(h, "[video] session session-1 ended"));
        }

        [Fact]
        public void J20_DoctorCompletesWithFeeScriptAndSickNote()
        {
            using var h = new Harness();
            var (patient, call) = IncomingCallAnswered(h);
            h.Do("tap btnEndCallNow.png");
            Assert.Contains("COMPLETE CONSULTATION", WaitFor(h, s => s.Contains("COMPLETE CONSULTATION")));
            var photo = Photo(h);
            // Sets the fee and attaches the same photo as both a script and a sick note, in that
            // order, which the documents' order on the server must match.
            h.Do("pick ratePicker ZAR 150", "tap SCRIPT", "photo " + photo, "tap SICK NOTE", "photo " + photo);
            var screen = h.Do("tap COMPLETE");
            // Completing closes the form, and the list then holds this one consultation, unpaid at
            // ZAR 150.
            Assert.DoesNotContain("COMPLETE CONSULTATION", screen);
            Assert.Contains("[list] 1 rows", screen);
            Assert.Contains("| UNPAID | ZAR  | 150 | .00 |", screen);

            // The completed consultation that the patient has not yet acknowledged carries the
            // amount, the currency and both documents.
            var done = Call<Consultation>(h, "Consultation/CheckForCompletedPendingAck/" + patient.UUID, patient.AccessToken);
            Assert.Equal((call.UCID, 150.0, "ZAR"), (done.UCID, done.Amount, done.Currency));
            Assert.Equal(new[] { DocumentType.Script, DocumentType.SickNote }, done.Documents.Select(d => d.Type));
            // both photos are in storage, where the documents' URLs point
            foreach (var d in done.Documents)
            {
                // Doctor documents go to the scripts container, not the testimage container that
                // self-test photos use.
                Assert.StartsWith(Azurite.Url + "/devstoreaccount1/scripts/", d.Url);
                Assert.Equal(File.ReadAllBytes(photo), new HttpClient().GetByteArrayAsync(d.Url).Result);
            }
        }

        [Fact]
        public void J20_ACallArrivingWhileCompletingLeavesTheScriptWithTheCompletedConsultation()
        {
            using var h = new Harness();
            var (patient, call) = IncomingCallAnswered(h);
            h.Do("tap btnEndCallNow.png");
            WaitFor(h, s => s.Contains("COMPLETE CONSULTATION"));
            // A second call from the same patient arrives while the completion form for the first
            // call is still open.
            var again = Call<Consultation>(h, "Consultation", patient.AccessToken, new Consultation { Doctor = call.Doctor, Patient = call.Patient,
                StatedReason = "FEVER", SessionID = "session-2", Type = ConsultationType.Now, ConsultationStatus = ConsultationStatus.Initiated });
            WaitFor(h, s => s.Contains("FEVER"));
            h.Do("pick ratePicker ZAR 150", "tap SCRIPT", "photo " + Photo(h), "tap COMPLETE");
            // The script attaches to the consultation being completed, and the consultation that
            // arrived meanwhile stays without documents.
            Assert.Equal(DocumentType.Script, Get(h, patient.AccessToken, call.UCID).Documents.Single().Type);
            Assert.Empty(Get(h, patient.AccessToken, again.UCID).Documents);
        }

        [Fact]
        public void J20_NoFeeOrAFailedUploadLeavesTheConsultationUnfinished()
        {
            using var h = new Harness();
            var (patient, call) = IncomingCallAnswered(h);
            h.Do("tap btnEndCallNow.png");
            WaitFor(h, s => s.Contains("COMPLETE CONSULTATION"));
            // Completing without a rate raises an alert, and dismissing it leaves the form open
            // with nothing finished, so the server still shows Completed.
            Assert.Contains("? alert: Consultation - The consultation could not be completed. Please select a rate and try again.", h.Do("tap COMPLETE"));
            var screen = h.Do("answer");
            Assert.Contains("COMPLETE CONSULTATION", screen);
            Assert.Contains("[list] 0 rows", screen);
            Assert.Equal(ConsultationStatus.Completed, Get(h, patient.AccessToken, call.UCID).ConsultationStatus);
            // A script that storage does not take is not added, and the doctor is told.
            Constants.ScriptStorageConnectionString = "";
            Assert.Contains("? alert: Script - The script could not be uploaded. Please try again.", h.Do("tap SCRIPT", "photo " + Photo(h)));
            h.Do("answer");
            // After the failed upload, the alert is dismissed and the consultation still has no
            // documents.
            Assert.Empty(Get(h, patient.AccessToken, call.UCID).Documents);
        }
    }
}
