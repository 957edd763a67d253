using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace PlayBoxConfigurationUtility.Tests
{
    public class WindowClassesTests : RegistryTest
    {
        [Fact]
        public void KBControlsFlagsOnlyInvalidURLs()
        {
            KBControls row = new KBControls { HomePageURL = "www.example.com", WhiteListURL = "not a url" };
            Assert.Null(row["HomePageURL"]);
            Assert.NotNull(row["WhiteListURL"]);

            KBControls emptyRow = new KBControls { WhiteListURL = "" };
            Assert.Null(emptyRow["WhiteListURL"]);
            Assert.Null(emptyRow["HomePageURL"]);
        }

        [Fact]
        public void ChromeExtensionsFlagsOnlyInvalidExtensionIDs()
        {
            Assert.Null(new ChromeExtensions { ChromeExtensionAppID = "aapbdbdomjkkjkaonfhkkikfgjllcleb" }["ChromeExtensionAppID"]);
            Assert.NotNull(new ChromeExtensions { ChromeExtensionAppID = "aapbdbdomjkkjkaonfhkkikfgjllclez" }["ChromeExtensionAppID"]);
            Assert.Null(new ChromeExtensions { ChromeExtensionAppID = "" }["ChromeExtensionAppID"]);
        }

        [Fact]
        public void BuiltInListMarksTheSavedBuiltInExtensions()
        {
            Assert.DoesNotContain(ExtensionsBuiltIn.GetExtensionsBuiltInList(), e => e.InstallExtension);

            string chosen = ExtensionsBuiltIn.GetExtensionsBuiltInList()[1].ExtensionID;
            SetValues(Registry.CurrentUser, ChromeOpts + @"\Extensions", "ExtCount", 2,
                "1", "<INSTALLED>;" + ExtensionsBuiltIn.GetExtensionsBuiltInList()[0].ExtensionID + ";https://clients2.google.com/service/update2/crx",
                "2", "<BUILT-IN>;" + chosen + ";https://clients2.google.com/service/update2/crx");

            Assert.Equal(new[] { chosen }, ExtensionsBuiltIn.GetExtensionsBuiltInList().Where(e => e.InstallExtension).Select(e => e.ExtensionID));
        }
    }
}
