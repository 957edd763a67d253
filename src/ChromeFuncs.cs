using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Alnenix.Utilities;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;

namespace Alnenix.SecureLockdown.Utilities
{
    /// <summary>
    /// Chrome's policies, profiles and folders, and the application's saved Chrome extension list
    /// </summary>
    public class ChromeFuncs
    {
        public class ChromeAppListInfo
        {
            public string ExtID { get; set; }
            public string ProfileName { get; set; }
            public string Update_url { get; set; }
            public bool Saved_app { get; set; }
        }

        public class PolEntry
        {
            public string Name { get; set; }
            public string Extension { get; set; }
            public string URL { get; set; }
        }

        internal const string GoogleUpdateURL = "https://clients2.google.com/service/update2/crx";
        private const string ChromePolicies = @"SOFTWARE\Policies\Google\Chrome";
        private const string ForcelistPath = ChromePolicies + @"\ExtensionInstallForcelist";

        //option saved under ChromeLockdownOpts, the Chrome policy it stands for, and the policy's value
        private static readonly Tuple<string, string, int>[] homeEditionPolicies =
        {
            Tuple.Create("NoOpenDialog", "AllowFileSelectionDialogs", 0),
            Tuple.Create("NoPrinting", "PrintingEnabled", 0),
            Tuple.Create("NoAddressBarSearch", "DefaultSearchProviderEnabled", 0),
            Tuple.Create("NoAutoFill", "AutofillAddressEnabled", 0),
            Tuple.Create("NoSavePasswords", "PasswordManagerEnabled", 0),
            Tuple.Create("NoChromeLogin", "BrowserSignin", 0),
            Tuple.Create("NoHistory", "SavingBrowserHistoryDisabled", 1),
            Tuple.Create("NoDownloads", "DownloadRestrictions", 3),
            Tuple.Create("NoFullscreen", "FullscreenAllowed", 0),
            Tuple.Create("NoBookmarkBar", "BookmarkBarEnabled", 0),
            Tuple.Create("NoEditBookmark", "EditBookmarksEnabled", 0),
            Tuple.Create("NoHomeButton", "ShowHomeButton", 0),
            Tuple.Create("NoIncognitoMode", "IncognitoModeAvailability", 1),
            Tuple.Create("IncognitoMode", "IncognitoModeAvailability", 2)
        };

        private static string chromeLockdownOpts()
        {
            return @"Software\Alnenix\" + SecureLockdownUtils.GetEdition() + @"\ChromeLockdownOpts";
        }

        private static string chromeUserData()
        {
            return Path.Combine(Environment.GetEnvironmentVariable("LOCALAPPDATA"), "Google", "Chrome", "User Data");
        }

        //the strings of values "1".."count" of an HKCU key
        private static List<string> getNumberedValues(string regPath, string countName)
        {
            int count = General.GetRegVal<int>(regPath, countName);
            return Enumerable.Range(1, count).Select(i => General.GetRegVal<string>(regPath, i.ToString())).ToList();
        }

        //the saved extensions ("Name;ID;URL") of the kinds asked for
        public static List<PolEntry> GetChromeExtensionsListFromRegistry(bool builtIn, bool installed, bool ignored, bool custom)
        {
            List<PolEntry> list = new List<PolEntry>();
            foreach (string entry in getNumberedValues(chromeLockdownOpts() + @"\Extensions", "ExtCount"))
            {
                string[] parts = entry.Split(';');
                if (parts.Length < 3)
                    continue;

                bool wanted;
                switch (parts[0])
                {
                    case "<BUILT-IN>": wanted = builtIn; break;
                    case "<INSTALLED>": wanted = installed; break;
                    case "<IGNORE>": wanted = ignored; break;
                    default: wanted = custom; break;
                }

                if (wanted)
                    list.Add(new PolEntry { Name = parts[0], Extension = parts[1], URL = parts[2] });
            }
            return list;
        }

        private static List<string> getForcelist()
        {
            using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(ForcelistPath))
            {
                if (rk == null)
                    return new List<string>();

                return rk.GetValueNames().Select(n => rk.GetValue(n).ToString()).ToList();
            }
        }

        private static void setForcelist(IEnumerable<string> entries)
        {
            Registry.LocalMachine.DeleteSubKeyTree(ForcelistPath, false);
            RegistryKey rk = Registry.LocalMachine.CreateSubKey(ForcelistPath);
            int i = 0;
            foreach (string entry in entries)
                rk.SetValue((++i).ToString(), entry, RegistryValueKind.String);
            rk.Close();
        }

        //the force-list holds every saved extension and the saved startup app
        public void SetChromeExtensionsAndApps()
        {
            List<string> entries = GetChromeExtensionsListFromRegistry(true, true, true, true).Select(e => e.Extension + ";" + e.URL).ToList();

            string opts = chromeLockdownOpts();
            string startupAppID = General.GetRegVal<string>(opts, "StartupAppID");
            if (startupAppID != string.Empty)
                entries.Add(startupAppID + ";" + General.GetRegVal<string>(opts, "StartupAppUpdateURL"));

            setForcelist(entries.Distinct());
        }

        public void SetChromeLockdownBrief()
        {
            SetChromeExtensionsAndApps();
        }

        public bool IsExtensionExistInChromePoliciesList(string id)
        {
            return getForcelist().Any(entry => entry.Split(';')[0] == id);
        }

        public void RemoveUnsavedLockedChromeExtensions(List<PolEntry> list)
        {
            setForcelist(getForcelist().Where(entry => !list.Any(e => e.Extension == entry.Split(';')[0])).ToList());
        }

        //the apps Chrome installs by default on Windows
        public static List<PolEntry> GetAppsDefaultList()
        {
            return new List<PolEntry>
            {
                new PolEntry { Name = "Docs", Extension = "aohghmighlieiainnegkcijnfilokake", URL = GoogleUpdateURL },
                new PolEntry { Name = "Sheets", Extension = "felcaaldnbdncclmgdcncolpebgiejap", URL = GoogleUpdateURL },
                new PolEntry { Name = "Slides", Extension = "aapocclcgogkmnckokdopfmhonfmgoek", URL = GoogleUpdateURL },
                new PolEntry { Name = "Drive", Extension = "apdfllckaahabafndbhieahigkjlhalf", URL = GoogleUpdateURL },
                new PolEntry { Name = "Gmail", Extension = "pjkljhegncpnkpknbcohdijeoejaedia", URL = GoogleUpdateURL },
                new PolEntry { Name = "YouTube", Extension = "blpcfgokakmgnkcojhhkbfbldkacnbeo", URL = GoogleUpdateURL }
            };
        }

        public static List<string> GetChromeURLsList(string appName, string regPath)
        {
            return getNumberedValues(regPath, "URLCount");
        }

        //the apps (or extensions) installed in the user's Chrome profiles, from their Preferences files
        public static List<ChromeAppListInfo> GetChromeAppListInfo(bool extensions = false)
        {
            List<ChromeAppListInfo> list = new List<ChromeAppListInfo>();
            string userData = chromeUserData();
            if (!Directory.Exists(userData))
                return list;

            foreach (string profileDir in Directory.GetDirectories(userData))
            {
                string profile = Path.GetFileName(profileDir);
                if (profile != "Default" && !profile.StartsWith("Profile "))
                    continue;

                foreach (string prefsFile in new[] { "Preferences", "Secure Preferences" }.Select(f => Path.Combine(profileDir, f)).Where(File.Exists))
                {
                    JObject settings = JObject.Parse(File.ReadAllText(prefsFile)).SelectToken("extensions.settings") as JObject;
                    if (settings == null)
                        continue;

                    foreach (JProperty ext in settings.Properties())
                    {
                        JObject manifest = ext.Value["manifest"] as JObject;
                        int location = (int?)ext.Value["location"] ?? 0;
                        bool isComponent = location == 5 || location == 10; //Chrome's own component extensions

                        if (manifest == null || isComponent || (manifest["app"] != null) == extensions || list.Any(i => i.ExtID == ext.Name && i.ProfileName == profile))
                            continue;

                        list.Add(new ChromeAppListInfo { ExtID = ext.Name, ProfileName = profile, Update_url = (string)manifest["update_url"] ?? string.Empty });
                    }
                }
            }
            return list;
        }

        public static string GetChromeInfo(string what)
        {
            string exePath = string.Empty;
            if (what.ToLower() == "exepath")
                exePath = General.GetRegVal<string>(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\chrome.exe", "", "HKLM");

            return exePath == string.Empty ? "not installed" : exePath;
        }

        public static void CloseChromeGracefully()
        {
            General.CloseUserUIProcess("chrome.exe");
            for (int i = 0; i < 10 && General.isProcessRunning("chrome.exe", true); i++)
                System.Threading.Thread.Sleep(500);
        }

        public static bool ResetChromeToDefault()
        {
            try
            {
                string userData = chromeUserData();
                if (Directory.Exists(userData))
                    Directory.Delete(userData, true);
                return true;
            }
            catch
            {
                return false;
            }
        }

        //"disable" renames Google Update's folder so that it can't run, "enable" renames it back
        public static bool RenameGoogleUpdateFolderName(string mode)
        {
            string enabledPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Google", "Update");
            string disabledPath = enabledPath + "_Disabled";
            string from = mode == "disable" ? enabledPath : disabledPath;
            string to = mode == "disable" ? disabledPath : enabledPath;

            try
            {
                if (Directory.Exists(from))
                    Directory.Move(from, to);
            }
            catch { } //in use: the caller ends Google Update's processes and tries again

            return !Directory.Exists(from);
        }

        //on a Windows Home edition, sets (or removes) the Chrome policies that the saved options stand for
        public void SetChromeLockdownOnWinHome(string mode)
        {
            if (!General.GetRegVal<string>(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "EditionID", "HKLM").StartsWith("Core"))
                return;

            string opts = chromeLockdownOpts();
            RegistryKey rk = Registry.LocalMachine.CreateSubKey(ChromePolicies);
            foreach (Tuple<string, string, int> policy in homeEditionPolicies)
            {
                if (mode == "enable" && General.GetRegVal<bool>(opts, policy.Item1))
                    rk.SetValue(policy.Item2, policy.Item3, RegistryValueKind.DWord);
                else if (mode == "disable")
                    rk.DeleteValue(policy.Item2, false);
            }
            rk.Close();
        }
    }
}
