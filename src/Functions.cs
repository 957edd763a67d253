using System;
using System.IO;
using Alnenix.SecureLockdown.Utilities;
using Alnenix.Utilities;
using Microsoft.Win32.TaskScheduler;

namespace PlayBoxConfigurationUtility
{
    public class Functions
    {
        //creates or deletes the task that starts workingDir\exeName at this user's logon;
        //the intro clip's and the agent's tasks live in the Alnenix folder, the launch tasks in the root folder
        public void setSLLaunchTask(bool create, bool inAlnenixFolder, string taskName, string description, string exeName, string workingDir, string arguments = "")
        {
            using (TaskService ts = new TaskService())
            {
                TaskFolder folder = inAlnenixFolder ? ts.RootFolder.CreateFolder(SecureLockdownUtils.TaskFolder, null, false) : ts.RootFolder;
                if (!create)
                {
                    folder.DeleteTask(taskName, false);
                    return;
                }

                string user = General.GetLoggedInUserName();
                TaskDefinition td = ts.NewTask();
                td.RegistrationInfo.Description = description;
                td.Principal.RunLevel = TaskRunLevel.Highest; //the utility and the lockdown program write HKLM
                td.Settings.DisallowStartIfOnBatteries = false;
                td.Settings.ExecutionTimeLimit = TimeSpan.Zero; //runs for as long as the session
                td.Triggers.Add(new LogonTrigger { UserId = user });
                td.Actions.Add(new ExecAction(Path.Combine(workingDir, exeName), arguments, workingDir));
                folder.RegisterTaskDefinition(taskName, td, TaskCreation.CreateOrUpdate, user, null, TaskLogonType.InteractiveToken);
            }
        }
    }
}
