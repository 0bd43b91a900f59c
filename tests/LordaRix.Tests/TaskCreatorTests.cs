using System;
using System.Diagnostics;
using System.Threading;
using LordaRix.ScheduleTask;
using Xunit;

namespace LordaRix.Tests
{
    public class TaskCreatorTests
    {
        private static bool WaitUntilStopped(string taskName)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (TaskCreator.IsTaskRunning(taskName))
            {
                if (watch.Elapsed > TimeSpan.FromSeconds(10))
                {
                    return false;
                }
                Thread.Sleep(50);
            }
            return true;
        }

        [Fact]
        public void InstantTask_IsCreatedStartedWatchedAndRemoved()
        {
            Assert.True(TaskCreator.CreateInstantTask("Instant", "test task", "/bin/sleep", "1"));
            Assert.False(TaskCreator.IsTaskRunning("Instant"));

            TaskCreator.StartTask("Instant");

            Assert.True(TaskCreator.IsTaskRunning("Instant"));
            Assert.True(WaitUntilStopped("Instant"));
            Assert.True(TaskCreator.RemoveTask("Instant"));
            // The task is gone: the service's GetTask throws, which RemoveTask reports.
            Assert.False(TaskCreator.RemoveTask("Instant"));
        }

        [Fact]
        public void LogonTask_IsCreatedInTheParentFolderAndRemoved()
        {
            Assert.True(TaskCreator.CreateLogonTask("Logon", "test task", "/bin/true", ""));

            Assert.NotNull(new TaskSchedulerClass().GetFolder(@"\Velvito-Calmelix").GetTask("Logon"));
            Assert.False(TaskCreator.RemoveTask("Logon"));
            Assert.True(TaskCreator.RemoveLogonTask("Logon"));
            Assert.False(TaskCreator.RemoveLogonTask("Logon"));
        }

        [Fact]
        public void TaskForLoggedOnUser_IsCreatedWithTheUserWmiGives()
        {
            using (LogCapture log = new LogCapture())
            {
                Assert.True(TaskCreator.CreateInstantTaskForLoggedOnUser("ForUser", "test task", "/bin/true", ""));

                // WMI throws under Mono, so the task is registered for an empty user name.
                Assert.Equal("", log.After("GetLoggedOnUser() - userName: "));
            }
            Assert.True(TaskCreator.RemoveTask("ForUser"));
        }
    }
}
