using System;
using System.IO;
using System.Linq;
using Alnenix.SecureLockdown.Utilities;
using Microsoft.Win32;
using Xunit;

namespace PlayBoxConfigurationUtility.Tests
{
    public class ChromeFuncsTests : RegistryTest
    {
        private const string Forcelist = @"SOFTWARE\Policies\Google\Chrome\ExtensionInstallForcelist";
        private const string Update = "https://clients2.google.com/service/update2/crx";

        private void saveExtensions()
        {
            SetValues(Registry.CurrentUser, ChromeOpts + @"\Extensions", "ExtCount", 4,
                "1", "My Tool;cccccccccccccccccccccccccccccccc;https://tools.example.com/update",
                "2", "<INSTALLED>;iiiiiiiiiiiiiiiiiiiiiiiiiiiiiiii;" + Update,
                "3", "<IGNORE>;gggggggggggggggggggggggggggggggg;" + Update,
                "4", "<BUILT-IN>;bbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbb;" + Update);
        }

        private static string[] forcelist()
        {
            using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(Forcelist))
                return rk.GetValueNames().OrderBy(n => int.Parse(n)).Select(n => (string)rk.GetValue(n)).ToArray();
        }

        [Fact]
        public void EachFlagSelectsItsKindOfSavedExtension()
        {
            Assert.Empty(ChromeFuncs.GetChromeExtensionsListFromRegistry(true, true, true, true));

            saveExtensions();

            Assert.Equal("cccccccccccccccccccccccccccccccc", ChromeFuncs.GetChromeExtensionsListFromRegistry(false, false, false, true).Single().Extension);
            Assert.Equal("My Tool", ChromeFuncs.GetChromeExtensionsListFromRegistry(false, false, false, true).Single().Name);
            Assert.Equal("https://tools.example.com/update", ChromeFuncs.GetChromeExtensionsListFromRegistry(false, false, false, true).Single().URL);
            Assert.Equal("iiiiiiiiiiiiiiiiiiiiiiiiiiiiiiii", ChromeFuncs.GetChromeExtensionsListFromRegistry(false, true, false, false).Single().Extension);
            Assert.Equal("gggggggggggggggggggggggggggggggg", ChromeFuncs.GetChromeExtensionsListFromRegistry(false, false, true, false).Single().Extension);
            Assert.Equal("bbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbb", ChromeFuncs.GetChromeExtensionsListFromRegistry(true, false, false, false).Single().Extension);
            Assert.Equal(new[] { "<INSTALLED>", "<BUILT-IN>" }, ChromeFuncs.GetChromeExtensionsListFromRegistry(true, true, false, false).Select(e => e.Name));
        }

        [Fact]
        public void ForcelistHoldsTheSavedExtensionsAndStartupAppUntilRemoved()
        {
            saveExtensions();
            SetValues(Registry.CurrentUser, ChromeOpts, "StartupAppID", "ssssssssssssssssssssssssssssssss", "StartupAppUpdateURL", Update);
            SetValues(Registry.LocalMachine, Forcelist, "1", "oooooooooooooooooooooooooooooooo;" + Update, "2", "x;y", "3", "z;y");

            ChromeFuncs cf = new ChromeFuncs();
            cf.SetChromeExtensionsAndApps();

            Assert.Equal(new[]
            {
                "cccccccccccccccccccccccccccccccc;https://tools.example.com/update",
                "iiiiiiiiiiiiiiiiiiiiiiiiiiiiiiii;" + Update,
                "gggggggggggggggggggggggggggggggg;" + Update,
                "bbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbb;" + Update,
                "ssssssssssssssssssssssssssssssss;" + Update
            }, forcelist());
            Assert.True(cf.IsExtensionExistInChromePoliciesList("gggggggggggggggggggggggggggggggg"));
            Assert.False(cf.IsExtensionExistInChromePoliciesList("oooooooooooooooooooooooooooooooo"));

            cf.RemoveUnsavedLockedChromeExtensions(ChromeFuncs.GetChromeExtensionsListFromRegistry(false, false, true, false));

            Assert.False(cf.IsExtensionExistInChromePoliciesList("gggggggggggggggggggggggggggggggg"));
            Assert.True(cf.IsExtensionExistInChromePoliciesList("ssssssssssssssssssssssssssssssss"));
            Assert.Equal(4, forcelist().Length);
            Assert.Equal(new[] { "1", "2", "3", "4" }, Registry.LocalMachine.OpenSubKey(Forcelist).GetValueNames().OrderBy(n => n));
        }

        [Fact]
        public void URLsListReadsUpToURLCount()
        {
            string allowed = ChromeOpts + @"\AllowedURLs";
            Assert.Empty(ChromeFuncs.GetChromeURLsList("SecureLockdown_v2_MA", allowed));

            SetValues(Registry.CurrentUser, allowed, "1", "www.example.com", "2", "example.org");
            Assert.Empty(ChromeFuncs.GetChromeURLsList("SecureLockdown_v2_MA", allowed));

            SetValues(Registry.CurrentUser, allowed, "URLCount", 2);
            Assert.Equal(new[] { "www.example.com", "example.org" }, ChromeFuncs.GetChromeURLsList("SecureLockdown_v2_MA", allowed));
        }

        [Fact]
        public void AppListTellsInstalledAppsFromExtensions()
        {
            string localAppData = Environment.GetEnvironmentVariable("LOCALAPPDATA");
            string temp = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string userData = Path.Combine(temp, "Google", "Chrome", "User Data");
            try
            {
                Environment.SetEnvironmentVariable("LOCALAPPDATA", temp);
                Assert.Empty(ChromeFuncs.GetChromeAppListInfo());

                Directory.CreateDirectory(Path.Combine(userData, "Default"));
                Directory.CreateDirectory(Path.Combine(userData, "Profile 2"));
                Directory.CreateDirectory(Path.Combine(userData, "System Profile"));
                File.WriteAllText(Path.Combine(userData, "Default", "Preferences"), @"{""extensions"": {""settings"": {
                    ""aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa"": {""location"": 1, ""manifest"": {""app"": {""launch"": {}}, ""update_url"": ""https://apps.example.com/update""}},
                    ""eeeeeeeeeeeeeeeeeeeeeeeeeeeeeeee"": {""location"": 1, ""manifest"": {""name"": ""Tool"", ""update_url"": ""https://tools.example.com/update""}},
                    ""kkkkkkkkkkkkkkkkkkkkkkkkkkkkkkkk"": {""location"": 5, ""manifest"": {""app"": {}}}}}}");
                File.WriteAllText(Path.Combine(userData, "Profile 2", "Secure Preferences"), @"{""extensions"": {""settings"": {
                    ""ffffffffffffffffffffffffffffffff"": {""location"": 1, ""manifest"": {""name"": ""Other""}}}}}");
                File.WriteAllText(Path.Combine(userData, "System Profile", "Preferences"), @"{""extensions"": {""settings"": {
                    ""hhhhhhhhhhhhhhhhhhhhhhhhhhhhhhhh"": {""location"": 1, ""manifest"": {""app"": {}}}}}}");

                ChromeFuncs.ChromeAppListInfo app = ChromeFuncs.GetChromeAppListInfo().Single();
                Assert.Equal("aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa", app.ExtID);
                Assert.Equal("Default", app.ProfileName);
                Assert.Equal("https://apps.example.com/update", app.Update_url);

                Assert.Equal(new[] { "Default:eeeeeeeeeeeeeeeeeeeeeeeeeeeeeeee", "Profile 2:ffffffffffffffffffffffffffffffff" },
                    ChromeFuncs.GetChromeAppListInfo(true).Select(e => e.ProfileName + ":" + e.ExtID).OrderBy(s => s));
            }
            finally
            {
                Environment.SetEnvironmentVariable("LOCALAPPDATA", localAppData);
                if (Directory.Exists(temp))
                    Directory.Delete(temp, true);
            }
        }

        [Fact]
        public void ChromeExePathComesFromAppPaths()
        {
            string appPaths = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\chrome.exe";
            Assert.Equal("not installed", ChromeFuncs.GetChromeInfo("exePath"));

            SetValues(Registry.LocalMachine, appPaths, "", @"C:\Program Files\Google\Chrome\Application\chrome.exe");
            Assert.Equal(@"C:\Program Files\Google\Chrome\Application\chrome.exe", ChromeFuncs.GetChromeInfo("exepath"));
        }

        [Fact]
        public void HomeEditionGetsThePoliciesOfTheSavedOptions()
        {
            string windows = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
            string policies = @"SOFTWARE\Policies\Google\Chrome";
            SetValues(Registry.CurrentUser, ChromeOpts, "NoPrinting", 1, "NoHistory", 1, "NoDownloads", 1, "NoBookmarkBar", 0, "IncognitoMode", 1);
            Make(Registry.LocalMachine, policies).Close();
            ChromeFuncs cf = new ChromeFuncs();

            SetValues(Registry.LocalMachine, windows, "EditionID", "Professional");
            cf.SetChromeLockdownOnWinHome("enable");
            Assert.Empty(Registry.LocalMachine.OpenSubKey(policies).GetValueNames());

            SetValues(Registry.LocalMachine, windows, "EditionID", "Core");
            cf.SetChromeLockdownOnWinHome("enable");
            using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(policies))
            {
                Assert.Equal(new[] { "DownloadRestrictions", "IncognitoModeAvailability", "PrintingEnabled", "SavingBrowserHistoryDisabled" }, rk.GetValueNames().OrderBy(n => n));
                Assert.Equal(0, rk.GetValue("PrintingEnabled"));
                Assert.Equal(1, rk.GetValue("SavingBrowserHistoryDisabled"));
                Assert.Equal(3, rk.GetValue("DownloadRestrictions"));
                Assert.Equal(2, rk.GetValue("IncognitoModeAvailability"));
            }

            cf.SetChromeLockdownOnWinHome("disable");
            Assert.Empty(Registry.LocalMachine.OpenSubKey(policies).GetValueNames());
        }
    }
}
