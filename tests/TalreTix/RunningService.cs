using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CalmeLix;
using MiveLor;
using Xunit;

namespace MiveLor.Tests.Service
{
    /// <summary>
    /// The service started as the service host starts it, with a client that collects its
    /// notifications.
    /// </summary>
    internal sealed class RunningService : IDisposable
    {
        private sealed class Service : global::TalreTix.TalreTix
        {
            public void Start() => OnStart(new string[0]);
            public void End() => OnStop();
        }

        public static readonly string EventLogFolder = Path.Combine(Path.GetTempPath(), "mivelor-eventlog");

        private readonly Service service = new Service();
        private readonly CommClient client;
        private readonly List<object> notifications = new List<object>();
        private bool isStopped;

        public RunningService(EventHandler<ConfigurationNotifyEventArgs> onConfiguration = null)
        {
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + EventLogFolder);
            client = new CommClient(
                (s, e) => Add(e.Task), (s, e) => Add(e), (s, id) => Add(id),
                onConfiguration ?? ((s, e) => Add(e.Configuration)), (s, e) => Add(e), (s, e) => Add("StartService"), (s, e) => Add("StopService"));
            service.Start();
        }

        private void Add(object notification)
        {
            lock (notifications)
            {
                notifications.Add(notification);
            }
        }

        /// <summary>
        /// Sends a command as the client does. Under Mono a pipe instance that has just answered
        /// takes a moment to be replaced, and a connection made in that moment is reset, so
        /// commands are a little apart, as a user's are.
        /// </summary>
        public ResponceData Send(CommCommand command)
        {
            Thread.Sleep(100);
            return CommClient.SendCommand(command, false);
        }

        /// <summary>Waits for a notification of type T that matches.</summary>
        public T WaitFor<T>(Func<T, bool> match = null, int timeout = 20000)
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < timeout)
            {
                lock (notifications)
                {
                    var found = notifications.OfType<T>().Where(match ?? (x => true)).ToList();
                    if (found.Count > 0)
                    {
                        return found[0];
                    }
                }
                Thread.Sleep(50);
            }
            throw new TimeoutException("No notification " + typeof(T).Name);
        }

        /// <summary>The statuses notified for a task, in order.</summary>
        public List<Statuses> StatusesOf(int taskID)
        {
            lock (notifications)
            {
                return notifications.OfType<TaskConditionNotifyEventArgs>().Where(x => x.TaskID == taskID).Select(x => x.TaskCondition.Status).ToList();
            }
        }

        /// <summary>Waits until the task's notified status is one of these.</summary>
        public void WaitForStatus(int taskID, params Statuses[] statuses)
        {
            WaitFor<TaskConditionNotifyEventArgs>(x => x.TaskID == taskID && statuses.Contains(x.TaskCondition.Status));
        }

        public void Stop()
        {
            if (!isStopped)
            {
                isStopped = true;
                service.End();
            }
        }

        public void Dispose()
        {
            Stop();
            WaitFor<string>(x => x == "StopService");
            client.Dispose();
        }

        /// <summary>Entries the service wrote to the event log.</summary>
        public static List<EventLogEntry> EventLogEntries()
        {
            return new EventLog("Application").Entries.Cast<EventLogEntry>().Where(x => x.Source == global::TalreTix.Program.ServiceName).ToList();
        }

        /// <summary>A task saved in the registry as the client registers it.</summary>
        public static TaskData NewTask(IAccount account, string source, bool isCyclic = false, int time = 0)
        {
            return new TaskData(new TaskData(), "test-" + Guid.NewGuid().ToString("N").Substring(0, 8), isCyclic, time, source, account);
        }

        public static string NewFolder(string name)
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), name + "-" + Guid.NewGuid().ToString("N"))).FullName;
        }

        /// <summary>An S3 address that accepts connections and never answers, so a login waits.</summary>
        public static TcpListener SilentServer()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Config.AWSServiceURL = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            return listener;
        }

        /// <summary>Removes every task left in the registry.</summary>
        public static void RemoveAllTasks()
        {
            var hive = Config.IsUseLocalMachineKey ? Microsoft.Win32.Registry.LocalMachine : Microsoft.Win32.Registry.CurrentUser;
            using (var key = hive.OpenSubKey(Config.RegKeySubPath, true))
            {
                foreach (var name in key?.GetSubKeyNames().Where(x => x.StartsWith("TaskID:", StringComparison.OrdinalIgnoreCase)) ?? new string[0])
                {
                    key.DeleteSubKeyTree(name);
                }
            }
        }
    }
}
