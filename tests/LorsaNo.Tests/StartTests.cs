/*
 * Checks the app's first page and the settings page's round trip through the database, reading the
 * text that Host.Start and Host.Do print.
 */
using System.Linq;
using Xunit;

namespace LorsaNo.Tests
{
    public class StartTests : AppTest
    {
        [Fact]
        public void StartsOnTheMenuWithItsIcons()
        {
            Assert.StartsWith("== JalvaRia-Assist Menu", Menu);
            // Substring(6) strips the "Image " prefix, leaving embedded resource names that must
            // also load from the App assembly.
            var icons = Menu.Split('\n').Where(line => line.StartsWith("Image ")).Select(line => line.Substring(6)).ToArray();
            Assert.Equal(new[] { "LorsaNo.Images.sync.png", "LorsaNo.Images.document.png", "LorsaNo.Images.settings.png" }, icons);
            foreach (var icon in icons)
                Assert.NotNull(typeof(App).Assembly.GetManifestResourceStream(icon));
        }

        [Fact]
        public void SettingsAreSavedAndShownAgain()
        {
            Do("3", "1 10.1.2.3", "2 Phone7");
            Assert.Contains("ALERT Saved: Settings saved successfully", Do("3"));

            var reopened = Do("back", "3");
            Assert.Contains("[1] Entry (Server IP address): 10.1.2.3", reopened);
            Assert.Contains("[2] Entry (Name for own device): Phone7", reopened);
        }
    }
}
