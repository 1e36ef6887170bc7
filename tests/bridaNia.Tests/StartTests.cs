/*
 * Checks that the landing page's login button opens the login page for each platform.
 */
using Xunit;

namespace bridaNia.Tests
{
    public class StartTests
    {
        [Fact]
        public void LandingPageLeadsToTheLoginPageOfEachPlatform()
        {
            using var h = new Harness();
            Assert.Contains("# LandingPage", h.Start().Screen());
            Assert.Contains("# LoginPageAndroid", h.Do("tap LOGIN"));
            // The newline stops "LoginPageAndroid" from matching the iOS heading.
            Assert.Contains("# LoginPage\n", h.Start("iOS").Do("tap LOGIN"));
        }
    }
}
