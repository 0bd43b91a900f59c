using System.IO;
using System.Security.Principal;
using LordaRix.Utilities;
using Microsoft.Win32;
using System;
using System.Globalization;
using HP.SupportFramework.Common.Utilities;
using System.Management;
using System.Security.AccessControl;
using System.Text.RegularExpressions;




namespace LordaRix.ScheduleTask
{
    public class TaskCreator
    {
        private static string dordalioName = "HP Support Assistant";
        public static bool disableIdleSetting = false;
        private static readonly string VelvitoCalmelix = "Velvito-Calmelix";
        private static ITaskFolder GetDORDALIOFolder()
        {
            TaskSchedulerClass scheduler = new TaskSchedulerClass();
            scheduler.Connect(null, null, null, null);
            ITaskFolder folder = null;
            ITaskFolder dordalioFolder = null;
            try
            {
                folder = scheduler.GetFolder(@"\" + TaskCreator.VelvitoCalmelix);
            }
            catch (Exception)
            {
                folder = scheduler.GetFolder(@"\").CreateFolder(TaskCreator.VelvitoCalmelix, null);
            }
            if (folder != null)
            {
                try
                {
                    dordalioFolder = scheduler.GetFolder(@"\" + TaskCreator.VelvitoCalmelix + @"\" + dordalioName);
                }
                catch (Exception)
                {
                    dordalioFolder = folder.CreateFolder(dordalioName, null);
                }
            }
            return dordalioFolder;
        }
        /// <summary>
        /// Gets the folder where the login task would be created.
        /// This is in parent folder, not in 6j and hence the code is duplicated
        /// </summary>
        /// <returns></returns>
        private static ITaskFolder GetHPFolder()
        {
            TaskSchedulerClass scheduler = new TaskSchedulerClass();
            scheduler.Connect(null, null, null, null);
            ITaskFolder folder = null;
            try
            {
                folder = scheduler.GetFolder(@"\" + TaskCreator.VelvitoCalmelix);
            }
            catch (Exception)
            {
                folder = scheduler.GetFolder(@"\").CreateFolder(TaskCreator.VelvitoCalmelix, null);
            }
            return folder;
        }
        /// <summary>
        /// Creates a task to be triggered when the user logs in.
        /// Added as a part of 6j for updated design
        /// </summary>
        /// <param name="taskName"></param>
        /// <param name="description"></param>
        /// <param name="strExePath"></param>
        /// <param name="commandLineSwitch"></param>
        /// <returns></returns>
        internal static bool CreateLogonTask(string taskName, string description, string strExePath, string commandLineSwitch)
        {
            try
            {
                TaskSchedulerClass scheduler = new TaskSchedulerClass();
                scheduler.Connect(null, null, null, null);
                ITaskDefinition taskDefination = scheduler.NewTask(0);
                taskDefination.RegistrationInfo.Author = "Example Vendor";
                taskDefination.RegistrationInfo.Description = description;
                taskDefination.Principal.RunLevel = TaskRunLevel.Highest;
                taskDefination.Settings.AllowDemandStart = true;
                taskDefination.Settings.StartWhenAvailable = true;
                taskDefination.Settings.DisallowStartIfOnBatteries = false;
                taskDefination.Settings.StopIfGoingOnBatteries = false;
                taskDefination.Settings.RunOnlyIfIdle = false;
                taskDefination.Settings.IdleSettings.RestartOnIdle = false;
                taskDefination.Settings.IdleSettings.StopOnIdleEnd = false;
                taskDefination.Settings.IdleSettings.WaitTimeout = "PT0S";
                taskDefination.Settings.AllowHardTerminate = false;
                taskDefination.Settings.ExecutionTimeLimit = "PT1H"; // 1 Hr, Allows user login trigger to run for 1 hr. before stopping it.
                taskDefination.Settings.Enabled = true;
                //task action
                IExecAction exec = (IExecAction)taskDefination.Actions.Create(TaskActionType.Execute);
                exec.Id = "Action";
                exec.Path = strExePath;
                exec.Arguments = commandLineSwitch;
                //triggers
                ILogonTrigger logon = (ILogonTrigger)taskDefination.Triggers.Create(TaskTriggerType.Logon);

                logon.StartBoundary = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", new CultureInfo("en-US"));
                logon.EndBoundary = DateTime.Now.AddYears(1).ToString("yyyy-MM-ddTHH:mm:ss", new CultureInfo("en-US"));
                ITaskFolder folder = TaskCreator.GetHPFolder();
                if (folder != null)
                {
                    string userAccessControlAccount = new SecurityIdentifier(
                    WellKnownSidType.BuiltinUsersSid, null).Translate(typeof(NTAccount)).Value;
                    folder.RegisterTaskDefinition(taskName,
                        taskDefination, (int)(TaskCreation.CreateOrUpdate),
                        userAccessControlAccount, null,
                        TaskLogonType.Group,
                        string.Empty);
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("TaskCreator - CreateLogonTask() - Exception: " + taskName + ": " + ex.Message, DebugLog.IndentType.None);
                }
                return false;
            }
            return true;
        }
        /// <summary>
        /// Method to create instant user tasks.
        /// By default creates a task to run with limited user provelege
        /// The option for runWithAdministrator allows the task to be created with admin provelege as well
        /// 6J changes. SWPM tasks are created with limited user access.
        /// </summary>
        /// <param name="taskName"></param>
        /// <param name="description"></param>
        /// <param name="strExePath"></param>
        /// <param name="commandLineSwitch"></param>
        /// <returns></returns>
        internal static bool CreateInstantTask(string taskName, string description, string strExePath, string commandLineSwitch, bool runWithAdministrator = false)
        {
            try
            {
                TaskSchedulerClass scheduler = new TaskSchedulerClass();
                scheduler.Connect(null, null, null, null);
                ITaskDefinition taskDefination = scheduler.NewTask(0);
                taskDefination.RegistrationInfo.Author = "Example Vendor";
                taskDefination.RegistrationInfo.Description = description;

                //if the method is invoked with need to run as admin, then use highest runlevel else use limited user
                if (runWithAdministrator)
                {
                    taskDefination.Principal.RunLevel = TaskRunLevel.Highest;
                }
                else
                {
                    taskDefination.Principal.RunLevel = TaskRunLevel.LUA;

                }

                taskDefination.Settings.AllowDemandStart = true;
                taskDefination.Settings.StartWhenAvailable = true;
                taskDefination.Settings.DisallowStartIfOnBatteries = false;
                taskDefination.Settings.StopIfGoingOnBatteries = false;
                taskDefination.Settings.RunOnlyIfIdle = false;
                taskDefination.Settings.IdleSettings.RestartOnIdle = false;
                taskDefination.Settings.IdleSettings.StopOnIdleEnd = false;
                taskDefination.Settings.IdleSettings.WaitTimeout = "PT0S";
                taskDefination.Settings.AllowHardTerminate = false;
                taskDefination.Settings.ExecutionTimeLimit = "PT1H"; // 1Hr
                taskDefination.Settings.Enabled = true;
                //task action
                IExecAction exec = (IExecAction)taskDefination.Actions.Create(TaskActionType.Execute);
                exec.Id = "Action";
                exec.Path = strExePath;
                exec.Arguments = commandLineSwitch;
                //task triggger
                ITimeTrigger triggerDefinition = (ITimeTrigger)taskDefination.Triggers.Create(TaskTriggerType.Time);
                triggerDefinition.Id = "Time";
                triggerDefinition.StartBoundary = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", new CultureInfo("en-US"));
                triggerDefinition.EndBoundary = DateTime.Now.AddHours(1).ToString("yyyy-MM-ddTHH:mm:ss", new CultureInfo("en-US"));
                ITaskFolder folder = TaskCreator.GetDORDALIOFolder();
                if (folder != null)
                {
                    //For Admin-Level Security, use system, and for limited user level use userAccessControlAccount
                    //Eg: SWPM tasks created in 6J has limited user access
                    var taskPrincipal = WellKnownSidType.BuiltinUsersSid; //Limited User Access
                    if (runWithAdministrator)
                    {
                        taskPrincipal = WellKnownSidType.BuiltinAdministratorsSid; //Admin user Access
                    }

                    string userAccessControlAccount = new SecurityIdentifier(taskPrincipal,null).Translate(typeof(NTAccount)).Value;
                    folder.RegisterTaskDefinition(taskName,
                        taskDefination, (int)(TaskCreation.CreateOrUpdate),
                        userAccessControlAccount, null,
                        TaskLogonType.Group,
                    string.Empty);
                }
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("LordaRix.Task.TaskCreator - RegisterInstantTask() - Error creating " + taskName + ": " + e.Message, DebugLog.IndentType.None);
                }
                return false;
            }
            return true;

        }
        /// <summary>
        /// Method to create instant task to run with limited user Privilege
        /// and run as the logged on user
        /// This is similar to CreateInstantTask with additional changes
        /// to allow the task to run as LoggedOnUser.
        /// 6J code, Updated task design in windows 11.
        /// </summary>
        /// <returns></returns>
        internal static bool CreateInstantTaskForLoggedOnUser(string taskName, string description, string strExePath, string commandLineSwitch)
        {
            try
            {
                TaskSchedulerClass scheduler = new TaskSchedulerClass();
                scheduler.Connect(null, null, null, null);
                ITaskDefinition taskDefination = scheduler.NewTask(0);
                taskDefination.RegistrationInfo.Author = "Example Vendor";
                taskDefination.RegistrationInfo.Description = description;

                //runs with limited user privilege
                taskDefination.Principal.RunLevel = TaskRunLevel.LUA;

                taskDefination.Settings.AllowDemandStart = true;
                taskDefination.Settings.StartWhenAvailable = true;
                taskDefination.Settings.DisallowStartIfOnBatteries = false;
                taskDefination.Settings.StopIfGoingOnBatteries = false;
                taskDefination.Settings.RunOnlyIfIdle = false;
                taskDefination.Settings.IdleSettings.RestartOnIdle = false;
                taskDefination.Settings.IdleSettings.StopOnIdleEnd = false;
                taskDefination.Settings.IdleSettings.WaitTimeout = "PT0S";
                taskDefination.Settings.AllowHardTerminate = false;
                taskDefination.Settings.ExecutionTimeLimit = "PT1H"; // 1Hr
                taskDefination.Settings.Enabled = true;
                //task action
                IExecAction exec = (IExecAction)taskDefination.Actions.Create(TaskActionType.Execute);
                exec.Id = "Action";
                exec.Path = strExePath;
                exec.Arguments = commandLineSwitch;
                //task triggger
                ITimeTrigger triggerDefinition = (ITimeTrigger)taskDefination.Triggers.Create(TaskTriggerType.Time);
                triggerDefinition.Id = "Time";
                triggerDefinition.StartBoundary = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", new CultureInfo("en-US"));
                triggerDefinition.EndBoundary = DateTime.Now.AddHours(1).ToString("yyyy-MM-ddTHH:mm:ss", new CultureInfo("en-US"));
                ITaskFolder folder = TaskCreator.GetDORDALIOFolder();
                if (folder != null)
                {
                    //Fetch the name of the loggedOn user and run the task with the loggedOn user as the owner.
                    string loggedInUser = GetLoggedOnUser();
                    folder.RegisterTaskDefinition(taskName,
                                            taskDefination, (int)(TaskCreation.CreateOrUpdate),
                                            loggedInUser, null,
                                            TaskLogonType.InteractiveToken,
                                            string.Empty);
                }
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("LordaRix.Task.TaskCreator - CreateInstantTaskForLoggedOnUser() - Error creating " + taskName + ": " + e.Message, DebugLog.IndentType.None);
                }
                return false;
            }
            return true;

        }

        /// <summary>
        /// Gets the logged on user.
        /// This is for Taking care of few OEM build which big not operate properly 
        /// in case of Task Scheduler 2.0 task as non admin with logged on user.
        /// </summary>
        /// <returns></returns>
        private static string GetLoggedOnUser()
        {
            string userName = "";
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(
                "SELECT * FROM Win32_ComputerSystem");

                foreach (ManagementObject result in searcher.Get())
                {
                    userName = result["UserName"].ToString();
                }

            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("LordaRix.Task.TaskCreator - GetLoggedOnUser() - Exception: " + e.Message, DebugLog.IndentType.None);
                }
            }
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("LordaRix.Task.TaskCreator - GetLoggedOnUser() - userName: " + userName, DebugLog.IndentType.None);
            }
            return userName;
        }
        internal static void StartTask(string strName)
        {
            try
            {
                ITaskFolder folder = TaskCreator.GetDORDALIOFolder();
                if (folder != null)
                {
                    IRegisteredTask registeredTask = folder.GetTask(strName);
                    if (registeredTask != null)
                    {
                        registeredTask.Run(null);
                    }
                }
            }
            catch { }
        }
        internal static bool RemoveTask(string taskName)
        {
            try
            {
                ITaskFolder folder = TaskCreator.GetDORDALIOFolder();
                if (folder != null)
                {
                    if (folder.GetTask(taskName) != null)
                    {
                        folder.DeleteTask(taskName, 0);
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Cleans Up logon tasks if existing. Created for 6J changes
        /// </summary>
        /// <param name="taskName"></param>
        /// <returns></returns>
        internal static bool RemoveLogonTask(string taskName)
        {
            try
            {
                ITaskFolder folder = TaskCreator.GetHPFolder();
                if (folder != null)
                {
                    if (folder.GetTask(taskName) != null)
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("TaskCreator - RemoveLogonTask() - Logon task was removed: " + taskName, DebugLog.IndentType.None);
                        }

                        folder.DeleteTask(taskName, 0);
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        internal static bool IsTaskRunning(string strName)
        {
            try
            {
                ITaskFolder folder = TaskCreator.GetDORDALIOFolder();
                if (folder != null)
                {
                    IRegisteredTask registeredTask = folder.GetTask(strName);
                    if (registeredTask != null)
                    {
                        if (registeredTask.State == TaskState.Running)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            catch
            {
                return false;
            }
        }
    }
}
