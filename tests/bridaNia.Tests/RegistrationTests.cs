/*
 * Registers through the Android and iOS registration pages and checks the dashboard, the region
 * stored by the backend, refusal of a duplicate email and the order of the iOS field checks.
 */
using Xunit;

namespace bridaNia.Tests
{
    // J2 register, on the Android and the iOS page, with region choice and terms acceptance.
    public class RegistrationTests
    {
        /// <summary>
        /// Fills every field the Android page asks for; tapping the terms brings up the region
        /// choice, which "answer" responds to.
        /// </summary>
        static readonly string[] Android =
        {
            "tap REGISTER NEW ACCOUNT", "type Name Jane", "type Surname Doe", "type \"Email Address\" jane@x.example",
            "type Password Secret123!", "tap Date of Birth", "pick date 1990-05-06", "tap OK", "pick Gender Female",
            "tap TERMS AND CONDITIONS", "answer Southern Africa", "tap I ACCEPT THE TERMS AND CONDITIONS",
        };

        [Fact]
        public void AndroidRegistrationOpensTheDashboardAndASecondOneWithTheSameEmailIsRefused()
        {
            using var h = new Harness();
            h.Start();
            // Append adds the final register tap, and the dashboard then shows the new name in
            // capitals.
            Assert.Contains("JANE DOE", h.Do(Android.Append("tap REGISTER ACCOUNT").ToArray()));
            Assert.Contains("# DashboardPageV3", h.Start().Screen());
            var login = h.Http.PostAsync("/api/v2/User/Login", new StringContent("{\"email\":\"jane@x.example\",\"pwd\":\"Secret123!\"}", System.Text.Encoding.UTF8, "application/json")).Result;
            // Choosing Southern Africa stores the region code "SA".
            Assert.Contains("\"region\":\"SA\"", login.Content.ReadAsStringAsync().Result);

            h.Do("menu", "tap LOGOUT");
            Assert.Contains("# RegistrationPageAndroid", h.Do(Android.Append("tap REGISTER ACCOUNT").ToArray()));
            // The refusal is reported through the phone's Told messages, not on the page.
            Assert.Contains("[busy] Error: This email address is already in use", h.Phone.Told);
        }

        [Fact]
        public void IosRegistrationValidatesEachFieldInTurn()
        {
            using var h = new Harness();
            h.Start("iOS");
            h.Do("tap REGISTER NEW ACCOUNT");
            (string input, string message)[] steps =
            {
                ("type entryRegistrationName Ian", "Enter your name and surname"),
                ("type entryRegistrationSurname Os", "Enter your name and surname"),
                ("type entryRegistrationEmail ian@x.example", "Your email address is required"),
                ("pick dobPicker 1985-01-02", "Provide your date of birth"),
                ("pick genderPicker Male", "Please select your gender"),
                ("tap TERMS AND CONDITIONS", "Accept the terms before registering"),
            };
            // Each register tap is made before the next field is filled, so it reports the first
            // missing field. With no name the message is "Enter your name and surname", and it
            // stays the same after the name until the surname is typed too.
            foreach (var (input, message) in steps)
            {
                Assert.Contains(message, h.Do("tap REGISTER ACCOUNT"));
                h.Do(input);
            }
            // The password isn't among the checked steps, so it is typed only here, before the
            // final tap.
            h.Do("answer UK | Europe", "tap I ACCEPT THE TERMS AND CONDITIONS", "type entryRegistrationPassword Secret123!");
            Assert.Contains("IAN OS", h.Do("tap REGISTER ACCOUNT"));
        }
    }
}
