using Alnenix.Utilities;
using Microsoft.Win32;
using Xunit;

namespace PlayBoxConfigurationUtility.Tests
{
    public class GeneralTests : RegistryTest
    {
        [Fact]
        public void GetRegValGivesDefaultsForMissingKeysAndValues()
        {
            Assert.Equal(string.Empty, General.GetRegVal<string>(AppKey + @"\NoSuchKey", "Password"));
            Assert.Equal(string.Empty, General.GetRegVal<string>(AppKey, "Password"));
            Assert.False(General.GetRegVal<bool>(AppKey, "SLAgentEnabled"));
            Assert.Equal(0, General.GetRegVal<int>(AppKey, "RestartInterval"));
        }

        [Fact]
        public void GetRegValConvertsDWordsAndStrings()
        {
            SetValues(Registry.CurrentUser, AppKey, "SLAgentEnabled", 1, "MasterAppPause", 0, "RestartInterval", 15, "RestartTime", "3:00 AM");

            Assert.True(General.GetRegVal<bool>(AppKey, "SLAgentEnabled"));
            Assert.False(General.GetRegVal<bool>(AppKey, "MasterAppPause"));
            Assert.Equal(15, General.GetRegVal<int>(AppKey, "RestartInterval"));
            Assert.Equal("3:00 AM", General.GetRegVal<string>(AppKey, "RestartTime"));
        }

        [Fact]
        public void GetRegValReadsTheHiveAsked()
        {
            SetValues(Registry.LocalMachine, AppKey + @"\RemoteSvcInfo", "City", "Oslo");

            Assert.Equal("Oslo", General.GetRegVal<string>(AppKey + @"\RemoteSvcInfo", "City", "HKLM"));
            Assert.Equal(string.Empty, General.GetRegVal<string>(AppKey + @"\RemoteSvcInfo", "City"));
        }

        [Fact]
        public void IsHKCURegkeyExistTellsWhetherTheKeyIsThere()
        {
            Assert.True(General.IsHKCURegkeyExist(AppKey));
            Assert.False(General.IsHKCURegkeyExist(ChromeOpts + @"\AllowedURLs"));
        }

        [Fact]
        public void SavedPasswordHidesThePasswordAndUnlocksOnlyWithIt()
        {
            string saved = General.HashPassword("open sesame");

            Assert.DoesNotContain("open sesame", saved);
            Assert.True(General.VerifyPassword("open sesame", saved));
            Assert.False(General.VerifyPassword("open sesame!", saved));
            Assert.True(General.VerifyPassword("open sesame", "open sesame"));
            Assert.False(General.VerifyPassword("open sesame", "open:sesame"));
        }

        [Theory]
        [InlineData("KIOSK-01", true)]
        [InlineData("", false)]
        [InlineData("KIOSK_01", false)]
        [InlineData("ABCDEFGHIJKLMNOP", false)]
        public void ValidateMachineNameTakesLettersDigitsAndDashesUpTo15(string name, bool valid)
        {
            Assert.Equal(valid, General.ValidateMachineName(name));
        }
    }
}
