using Alnenix.SecureLockdown.Utilities;
using Microsoft.Win32;
using Xunit;

namespace PlayBoxConfigurationUtility.Tests
{
    public class SecureLockdownUtilsTests : RegistryTest
    {
        [Theory]
        [InlineData("https://www.example.com/page?id=3")]
        [InlineData("www.example.com/page")]
        public void ValidateURLTakesWebAddresses(string url)
        {
            Assert.True(SecureLockdownUtils.ValidateURL(url));
        }

        [Theory]
        [InlineData("example .com")]
        [InlineData("localhost")]
        [InlineData("ftp://example.com")]
        public void ValidateURLRefusesOtherText(string url)
        {
            Assert.False(SecureLockdownUtils.ValidateURL(url));
        }

        [Fact]
        public void CommandVerbIsWrittenForTheLockdownProgramAndReadBack()
        {
            Assert.Equal(string.Empty, SecureLockdownUtils.GetSLCommandVerb());

            SecureLockdownUtils.SetSLCommandVerb("playbox_enable_lockdown_brief");
            Assert.Equal("playbox_enable_lockdown_brief", SecureLockdownUtils.GetSLCommandVerb());

            //the lockdown program empties the mailbox when done
            SetValues(Registry.CurrentUser, AppKey, "SLCommandVerb", "");
            Assert.Equal(string.Empty, SecureLockdownUtils.GetSLCommandVerb());
        }

        [Fact]
        public void GetEditionNamesTheOneInstalledEdition()
        {
            Make(Registry.LocalMachine, @"SOFTWARE\Alnenix\Other").Close();
            Assert.Equal("SecureLockdown_v2_MA", SecureLockdownUtils.GetEdition(), ignoreCase: true); //Mono keeps key names in lower case

            Make(Registry.LocalMachine, @"SOFTWARE\Alnenix\SecureLockdown_v2_SE").Close();
            Assert.Equal("Invalid_Installation", SecureLockdownUtils.GetEdition());
        }
    }
}
