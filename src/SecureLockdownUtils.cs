using System;
using System.Linq;
using System.Text.RegularExpressions;
using Alnenix.Utilities;
using Microsoft.Win32;
using Microsoft.Win32.TaskScheduler;

namespace Alnenix.SecureLockdown.Utilities
{
    /// <summary>
    /// Talks to the lockdown program (AlnenixSecureLockdownV2.exe) and its agent (SLAgent.exe)
    /// through the registry and their Task Scheduler tasks
    /// </summary>
    public static class SecureLockdownUtils
    {
        //the folder of the agent's and the intro clip's tasks; the launch tasks live in the root folder
        internal const string TaskFolder = "Alnenix";
        private const string AgentTaskPath = @"\" + TaskFolder + @"\Alnenix_SL_AgentTask";
        private const string CommandVerbName = "SLCommandVerb";

        //the installed edition: the subkey of HKLM\SOFTWARE\Alnenix named SecureLockdown*
        public static string GetEdition()
        {
            using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Alnenix"))
            {
                string[] editions = rk == null ? new string[0] : rk.GetSubKeyNames().Where(n => n.StartsWith("SecureLockdown", StringComparison.OrdinalIgnoreCase)).ToArray();
                if (editions.Length > 1)
                    return "Invalid_Installation";

                return editions.Length == 1 ? editions[0] : string.Empty;
            }
        }

        private static string launchTaskPath()
        {
            return @"\Alnenix_SL_LaunchTask-" + General.GetLoggedInUserName().Replace("\\", "-");
        }

        //runs the action on the task at that path; false when there is no such task
        private static bool withTask(string path, Action<Task> action)
        {
            using (TaskService ts = new TaskService())
            {
                Task task = ts.GetTask(path);
                if (task != null)
                    action(task);
                return task != null;
            }
        }

        //the lockdown program starts at this user's logon
        public static bool IsEnabled()
        {
            bool enabled = false;
            withTask(launchTaskPath(), task => enabled = task.Enabled);
            return enabled;
        }

        public static bool StartSLUsingTaskScheduler()
        {
            try
            {
                return withTask(launchTaskPath(), task => task.Run());
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool IsRunning()
        {
            return General.isProcessRunning("AlnenixSecureLockdownV2.exe");
        }

        public static void RunSLAgentTask(bool run)
        {
            withTask(AgentTaskPath, task =>
            {
                if (run)
                    task.Run();
                else
                    task.Stop();
            });
        }

        public static void SetSLAgentTask(bool enabled, bool run)
        {
            withTask(AgentTaskPath, task =>
            {
                task.Enabled = enabled;
                if (run)
                    task.Run();
            });
        }

        //the command mailbox the lockdown program polls and empties when done
        public static void SetSLCommandVerb(string verb)
        {
            RegistryKey rk = Registry.CurrentUser.CreateSubKey(@"Software\Alnenix\" + GetEdition());
            rk.SetValue(CommandVerbName, verb, RegistryValueKind.String);
            rk.Close();
        }

        public static string GetSLCommandVerb()
        {
            return General.GetRegVal<string>(@"Software\Alnenix\" + GetEdition(), CommandVerbName);
        }

        public static string GetRegMachineID()
        {
            return General.GetRegVal<string>(@"SOFTWARE\Microsoft\Cryptography", "MachineGuid", "HKLM");
        }

        public static string GetRegLicensedTo()
        {
            return General.GetRegVal<string>(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "RegisteredOwner", "HKLM");
        }

        //an http or https URL, or a host name with a dot and an optional path
        public static bool ValidateURL(string url)
        {
            return Regex.IsMatch(url, @"^(https?://)?[A-Za-z0-9-]+(\.[A-Za-z0-9-]+)+(:\d+)?([/?#]\S*)?$", RegexOptions.IgnoreCase);
        }
    }
}
