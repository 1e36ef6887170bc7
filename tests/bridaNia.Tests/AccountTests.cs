/*
 * Drives the app on the phone through Harness and asserts on the screen text it returns: each test
 * gets a fresh backend, registers an account or uses the seeded doctor, then sends text commands
 * such as "tap", "type", "menu" and "wait". Harness.Start restarts the app but keeps its data
 * folder, so a screen after a restart shows what the app kept, such as a login. Do returns only
 * the screen after its last command.
 */
using System.Net.Http.Json;
using Xunit;

namespace bridaNia.Tests
{
    // J1 start, J3 log in, J4 reset password, J5 log out, J22 menus.
    public class AccountTests
    {
        [Fact]
        public void PatientLogsInStaysLoggedInAcrossARestartAndLogsOut()
        {
            using var h = new Harness();
            h.Register("pat@x.example", "Secret123!");
            h.Start();
            Assert.Contains("# DashboardPageV3", h.LogIn("pat@x.example", "Secret123!"));
            // Register always sends the name "Pat" and the surname "Ient", and the dashboard shows
            // them in capitals.
            Assert.Contains("PAT IENT", h.Phone.Screen());
            // Restarting with the same data folder opens the dashboard again, not the landing
            // page, so the login outlived the restart.
            Assert.Contains("# DashboardPageV3", h.Start().Screen());
            Assert.Contains("# LandingPage", h.Do("menu", "tap LOGOUT"));
            Assert.Contains("# LandingPage", h.Start().Screen());
        }

        /// <summary>
        /// The doctor account is seeded by the backend, so no Register call is needed.
        /// </summary>
        [Fact]
        public void DoctorLogsInToTheDoctorDashboardOnBothPlatformsAndLogsOut()
        {
            using var h = new Harness();
            h.Start("iOS");
            var screen = h.LogIn("doctor@bridania.example", "Doctor123!");
            Assert.Contains("# DrDashboardPage", screen);
            Assert.Contains("CODE - TM4K7Q", screen);
            // Restarting on Android keeps the data folder from the iOS run, so the doctor stays
            // logged in across platforms.
            Assert.Contains("# DrDashboardPage", h.Start("Android").Screen());
            Assert.Contains("# LandingPage", h.Do("tap MENU", "tap LOGOUT"));
            Assert.Contains("# DrDashboardPage", h.LogIn("doctor@bridania.example", "Doctor123!"));
        }

        [Fact]
        public void AWrongPasswordKeepsThePersonOnTheLoginPage()
        {
            using var h = new Harness();
            h.Register("pat@x.example", "Secret123!");
            foreach (var platform in new[] { "Android", "iOS" })
            {
                h.Start(platform);
                // The same harness is restarted on each platform, and the account registered once
                // serves both.
                var screen = h.LogIn("pat@x.example", "wrong");
                // The login button still being shown means the person is still on the login page.
                Assert.Contains("#btnLoginUser", screen);
                Assert.DoesNotContain("Dashboard", screen);
            }
        }

        [Fact]
        public void PasswordResetTakesTheMailedCodeThenTheNewPassword()
        {
            using var h = new Harness();
            h.Register("pat@x.example", "Secret123!");
            h.Start();
            h.Do("tap LOGIN", "type entryLoginEmail pat@x.example", "tap Forgot your password?", "tap btnRequestReset");
            // The backend's debug route returns the reset code that was mailed for this address.
            var code = h.Http.GetStringAsync("/_debug/reset/pat@x.example").Result;
            // Picks a code that cannot match: a code of "1111" gives "2222", and any other code,
            // such as "4821", gives "1111".
            var wrong = code == "1111" ? "2222" : "1111";
            Assert.Contains("ENTER CODE", h.Do("type maskedCode " + wrong));
            // Only the right code leads on to the new password, and applying it returns to the
            // login page.
            Assert.Contains("# LoginPageAndroid", h.Do("type maskedCode " + code, "type entryNewPassword NewPass123!", "tap btnApplyNewPassword"));
            // The email typed earlier is still in place, so only the new password is typed.
            Assert.Contains("# DashboardPageV3", h.Do("type entryLoginPassword NewPass123!", "tap btnLoginUser"));
        }

        [Fact]
        public void MenuShowsTheVersionAndOpensEachJob()
        {
            using var h = new Harness();
            h.Register("pat@x.example", "Secret123!");
            h.Start();
            h.LogIn("pat@x.example", "Secret123!");
            Assert.Contains("bridaNia Version 1.0 (UAT) Lite", h.Do("menu"));
            Assert.Contains("# VIEW DOCUMENTS (DocumentsPage)", h.Do("tap menuDocuments"));
            // Each menu item opens a page, so the menu is opened again before every tap.
            Assert.Contains("# Bookings (BrowserPage)", h.Do("menu", "tap menuBookings"));
            Assert.Contains("# Tests2Go (BrowserPage)", h.Do("menu", "tap menuTestsToGo"));
            Assert.Contains("# SelfTestController", h.Do("menu", "tap menuSelfTesting"));
            Assert.Contains("# EditProfilePageAndroid", h.Do("menu", "tap menuEditProfile"));
        }

        [Fact]
        public void DoctorMenuSetsTheStatusEditsTheProfileAndListsAppointments()
        {
            using var h = new Harness();
            // Seeds an appointment three days from now for the doctor, and throws unless the
            // backend answers with a success status.
            h.Http.PostAsJsonAsync("/_debug/appointment", new { email = "doctor@bridania.example", type = "Follow-up", datetime = DateTimeOffset.UtcNow.AddDays(3) }).Result.EnsureSuccessStatusCode();
            h.Start("iOS");
            h.LogIn("doctor@bridania.example", "Doctor123!");
            Assert.Contains("#btnOnline", h.Do("menu", "tap menuStatus"));
            // The status still shows after a restart, so it was kept.
            Assert.Contains("#btnOnline", h.Start("iOS").Screen());
            Assert.Contains("# EditProfilePage", h.Do("menu", "tap lblTapToEdit"));
            Assert.Contains("Follow-up", h.Do("back", "menu", "tap menuAppointment"));
            h.Start("Android");
            // Android is tapped by its label text, while iOS uses the lblTapToEdit name.
            Assert.Contains("# EditProfilePageAndroid", h.Do("menu", "tap TAP TO EDIT YOUR PROFILE"));
            // The wait gives the save time to finish before the menu shows the doctor's name in
            // capitals with the new first name.
            Assert.Contains("DR. GREGORY MOKOENA", h.Do("type entryRegistrationName Gregory", "tap Button_SaveChanges", "wait 2", "menu"));
        }
    
        [Fact]
        public void AnExpiredAccessTokenIsRefreshedAndTheCallRetried()
        {
            using var h = new Harness();
            h.Register("pat@x.example", "Secret123!");
            h.Start();
            h.LogIn("pat@x.example", "Secret123!");
            var refresh = Xamarin.Essentials.SecureStorage.GetAsync("refreshToken").Result;
            // Overwrites the access token with an invalid one, so the next API call must refresh
            // it.
            Xamarin.Essentials.SecureStorage.SetAsync("accessToken", "expired").Wait();
            // Runs the API call on the phone's main thread and returns its task without waiting
            // for it.
            var call = h.Phone.OnMain(() => Services.ApiService.GetUser(Helpers.UserMethods.GetUserUUID()));
            // Sends up to ten "wait 1" commands until the call completes.
            for (int i = 0; i < 10 && !call.IsCompleted; i++) h.Do("wait 1");
            var user = call.Result;
            Assert.Equal("pat@x.example", user.Email);
            Assert.NotEqual("expired", Xamarin.Essentials.SecureStorage.GetAsync("accessToken").Result);
            // A new refresh token shows that the refresh ran and replaced both tokens.
            Assert.NotEqual(refresh, Xamarin.Essentials.SecureStorage.GetAsync("refreshToken").Result);
        }
    }
}
