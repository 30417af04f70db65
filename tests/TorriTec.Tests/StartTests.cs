/*
 * Checks that a new install opens the login page, and that signing in reaches the main page
 * showing a server image path.
 */
using Xunit;

namespace TorriTec.Tests
{
    public class StartTests
    {
        [Fact]
        public void NewInstallShowsLoginAndSignInOpensMainPage()
        {
            using var shop = new Shop();
            Assert.Contains("== LoginPage", shop.Launch());
            var screen = shop.SignIn();
            Assert.Contains("MainPageContent", screen);
            Assert.Contains("/pics/1045s.jpg", screen);
        }
    }
}
