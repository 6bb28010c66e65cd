/*
 * Connects this process to a local service over two named pipes. The static SendCommand opens a
 * new connection to MiveLorServerPipe for each call, writes one command, reads back a
 * length-prefixed response and reports through the static OnServiceAlive whether a server
 * answered. Each CommClient instance runs a background thread that listens on MiveLorClientPipe
 * and reads one notification per connection: a fixed header plus optional payload. It then raises
 * the handler passed to the constructor that matches the notify code. Dispose sets IsThreadExit
 * and blocks until that thread ends.
 */
using System;
using System.Threading;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using CalmeLix;

namespace MiveLor
{
    public class CommClient : IDisposable
    {
        /// <summary>
        /// Replaced with a new server stream on each pass of the listen loop; ReceiveCallBack reads
        /// from whichever instance is current.
        /// </summary>
        private NamedPipeServerStream PipeStream;
        private Thread PipeThread
        {
            get;
            set;
        }
        /// <summary>
        /// Set by ReceiveCallBack when a notification has been handled, so the listen loop can drop
        /// the connection without waiting its full one-second limit.
        /// </summary>
        private ManualResetEvent ReadEndEvent;
        /// <summary>
        /// Polled by the listen loop every 100 ms while it waits for a connection; Dispose sets it
        /// to stop the thread.
        /// </summary>
        private bool IsThreadExit
        {
            get;
            set;
        }

        /// <summary>
        /// Static, so every subscriber hears about every SendCommand call from any instance; sender
        /// is null and the flag is true when a response code other than NOSERVER came back.
        /// </summary>
        public static event EventHandler<bool> OnServiceAlive;
        private event EventHandler<TaskInfoNotifyEventArgs> OnTaskInfoNotify;
        private event EventHandler<TaskConditionNotifyEventArgs> OnChangeStatus;
        private event EventHandler<int> OnTaskRemoved;
        private event EventHandler<ConfigurationNotifyEventArgs> OnConfigurationNotify;
        private event EventHandler<DownloadNotifyEventArgs> OnDownloadNotify;
        private event EventHandler<EventArgs> OnStartServiceNotify;
        private event EventHandler<EventArgs> OnStopServiceNotify;

        /// <summary>
        /// Null handlers are allowed, because each event is raised with ?.Invoke. The thread is a
        /// background thread, so it does not keep the process alive on exit.
        /// </summary>
        public CommClient(
            EventHandler<TaskInfoNotifyEventArgs> OnTaskInfoNotify, 
            EventHandler<TaskConditionNotifyEventArgs> OnChangeStatus, 
            EventHandler<int> OnTaskRemoved, 
            EventHandler<ConfigurationNotifyEventArgs> OnConfigurationNotify, 
            EventHandler<DownloadNotifyEventArgs> OnDownloadNotify, 
            EventHandler<EventArgs> OnStartServiceNotify, 
            EventHandler<EventArgs> OnStopServiceNotify)
        {
            this.OnTaskInfoNotify += OnTaskInfoNotify;
            this.OnChangeStatus += OnChangeStatus;
            this.OnTaskRemoved += OnTaskRemoved;
            this.OnConfigurationNotify += OnConfigurationNotify;
            this.OnDownloadNotify += OnDownloadNotify;
            this.OnStartServiceNotify += OnStartServiceNotify;
            this.OnStopServiceNotify += OnStopServiceNotify;
            this.PipeThread = new Thread(new ThreadStart(PipeThreadFunc));
            this.PipeThread.IsBackground = true;
            this.PipeThread.Start();
        }

        /// <summary>
        /// Returns NOSERVER unless a response with a positive body length was read and
        /// deserialized. Pass false for isOnServiceAliveEvent to skip the liveness notification.
        /// </summary>
        public static ResponceData SendCommand(CommCommand cmd, bool isOnServiceAliveEvent = true)
        {
            ResponceData ret = new ResponceData()
            {
                ResponceCode = CommCommand.ResponceCodes.NOSERVER
            };

            CommCommand.CommandCodes code = CommCommand.GetCommandCode(cmd.DataBuffer);
            // Relies on the enum order: only command codes declared before GetRunningTask are
            // logged with their task ID.
            if (code < CommCommand.CommandCodes.GetRunningTask)
            {
                Functions.DebugLog("コマンド送信 CMD:" + CommCommand.GetCommandCode(cmd.DataBuffer).ToString() + "\t" + "TaskID:" + CommCommand.GetTaskID(cmd.DataBuffer).ToString());
            }
            if (code == CommCommand.CommandCodes.TokenUpdateNotify)
            {
                Functions.DebugLog("コマンド送信 CMD:" + CommCommand.GetCommandCode(cmd.DataBuffer).ToString());
            }
            
            // Start value for the connect timeout; it grows only on the semaphore-timeout error
            // below.
            int timeout = Config.ClientConnectTimeout;
            while(true)
            {
                // A new client connection is made for each attempt, so a retry after `continue`
                // begins from a fresh stream.
                using (NamedPipeClientStream pipeclient = new NamedPipeClientStream(".", "MiveLorServerPipe", PipeDirection.InOut))
                {
                    try
                    {
                        pipeclient.Connect(timeout);

                        if(pipeclient.IsConnected)
                        {
                            pipeclient.Write(cmd.DataBuffer, 0, cmd.DataBuffer.Length);

                            byte[] buffer = new byte[CommCommand.BUFFERLENGTHSIZE];
                            pipeclient.Read(buffer, 0, CommCommand.BUFFERLENGTHSIZE);
                            // The length counts the length field itself.
                            int length = (int)CommCommand.GetUInt32Value(buffer, 0) - CommCommand.BUFFERLENGTHSIZE;

                            if (length > 0)
                            {
                                buffer = new byte[length];
                                // 分かれて届いた応答も全部読む
                                for (int read = 0, count = 1; read < length && count > 0; read += count)
                                {
                                    count = pipeclient.Read(buffer, read, length - read);
                                }

                                ret = ResponceData.Deserialization(buffer);
                            }
                            else
                            {
                                Functions.DebugLog("受信データのサイズが 0 ってことはなにかしら問題発生している");
                            }
                        }
                        else
                        {
                            Functions.DebugLog("No Connect");
                        }
                        break;
                    }
                    catch(Exception ex)
                    {
                        Functions.DebugLog(ex.Message);
                        // Retries with 100 ms more each time while the timeout is under 1000.
                        // Starting at 500, attempts run at 500, 600, 700, 800, 900 and 1000 ms,
                        // and the failure at 1000 ends the loop.
                        if (ex.HResult == -2147024775) // The semaphore timeout period has expired
                        {
                            if(timeout < 1000)
                            {
                                timeout += 100;
                                continue;
                            }
                        }
                        // Any other exception ends the loop at once, so the call returns NOSERVER.
                        break;
                    }
                    finally
                    {
                        pipeclient.Dispose();
                    }
                }
            }
            if(isOnServiceAliveEvent)
            {
                // Raised after the loop whatever the outcome, so a failed call reports false to
                // listeners.
                OnServiceAlive?.Invoke(null, ret.ResponceCode != CommCommand.ResponceCodes.NOSERVER);
            }
            return ret;
        }

        private void PipeThreadFunc()
        {
            Functions.DebugLog("PipeThreadFunc Thread Start");
            // Starts signalled; it is reset only just before a read begins.
            ReadEndEvent = new ManualResetEvent(true);
            // The header is three length-sized fields; its layout is read through CommCommand's
            // GetNotifyCode, GetTaskID and GetDataLength.
            byte[] header = new byte[CommCommand.BUFFERLENGTHSIZE * 3];
            while (!IsThreadExit)
            {
                // Allows one instance and inbound-only traffic, so the service writes and this
                // side only reads. Asynchronous mode is needed for WaitForConnectionAsync and
                // BeginRead.
                using (PipeStream = new NamedPipeServerStream("MiveLorClientPipe", PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                {
                    try
                    {
                        using (var cancel = new CancellationTokenSource())
                        {
                            var task = PipeStream.WaitForConnectionAsync(cancel.Token);

                            // Waits in 100 ms steps so that IsThreadExit is checked between them.
                            // Cancelling makes Wait throw, and the empty catch below absorbs that.
                            while (!task.Wait(100, cancel.Token))
                            {
                                if (IsThreadExit)
                                {
                                    cancel.Cancel(true);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                    }

                    // 接続できなかったときは読まない
                    if (!IsThreadExit && PipeStream.IsConnected)
                    {
                        ReadEndEvent.Reset();
                        PipeStream.BeginRead(header, 0, header.Length, new AsyncCallback(ReceiveCallBack), header);
                        // Waits at most one second for ReceiveCallBack; after that the using block
                        // disposes the pipe and a new one is created for the next notification.
                        ReadEndEvent.WaitOne(1000);
                    }
                }
            }
            Functions.DebugLog("PipeThreadFunc Thread Exit");
        }

        /// <summary>
        /// 受信
        /// </summary>
        private void ReceiveCallBack(IAsyncResult ar)
        {
            ManualResetEvent OptReadEvent;

            try
            {
                // The callback runs on the thread that completes the read, so every handler below
                // is raised there, not on the thread that built this object.
                var length = PipeStream.EndRead(ar);
                byte[] header = (byte[])ar.AsyncState;
                // A short read means the notify code and task ID fields cannot be trusted, so the
                // notification is dropped.
                if (length < header.Length) throw new Exception("通知コードを受信できなかった");

                // 残りのデータも読み込む
                byte[] datas = null;
                // The data length counts the header too. For example, if the header reports
                // header.Length + 20, then rest is 20. With rest of 0 or less, datas stays null.
                int rest = CommCommand.GetDataLength(header) - length;
                if (rest > 0)
                {
                    datas = new byte[rest];
                    int received = 0;
                    OptReadEvent = new ManualResetEvent(false);
                    // The payload is read with a second asynchronous read, and this callback waits
                    // for it on OptReadEvent.
                    PipeStream.BeginRead(datas, 0, datas.Length, new AsyncCallback((x) =>
                    {
                        try
                        {
                            // 分かれて届いた残りも読み、全部受け取ったら知らせる
                            for (var c = received = PipeStream.EndRead(x); c > 0 && received < rest; received += c)
                            {
                                c = PipeStream.Read(datas, received, rest - received);
                            }
                            OptReadEvent.Set();
                        }
                        catch (Exception ex)
                        {
                        }
                        return;
                    }), null);
                    // Counts as received only if the inner read signalled within one second and
                    // collected exactly rest bytes.
                    bool isReceived = OptReadEvent.WaitOne(1000) && received == rest;
                    OptReadEvent.Dispose();
                    if (!isReceived) throw new Exception("通知データを受信できなかった");
                }
                // Codes that are not listed are ignored. TaskRemoved, StartService and StopService
                // use only the header, so they work with datas left null.
                switch (CommCommand.GetNotifyCode(header))
                {
                    case CommCommand.NotifyCodes.TaskInfo:
                        {
                            TaskData task = TaskData.Deserialization(datas);
                            OnTaskInfoNotify?.Invoke(this, new TaskInfoNotifyEventArgs(task));
                        }
                        break;
                    case CommCommand.NotifyCodes.TaskCondition:
                        {
                            int taskid = CommCommand.GetTaskID(header);
                            TaskConditionData condition = TaskConditionData.Deserialization(datas);
                            OnChangeStatus?.Invoke(this, new TaskConditionNotifyEventArgs(taskid, condition));
                        }
                        break;
                    case CommCommand.NotifyCodes.TaskRemoved:
                        {
                            OnTaskRemoved?.Invoke(this, CommCommand.GetTaskID(header));
                        }
                        break;
                    case CommCommand.NotifyCodes.Configuration:
                        {
                            ConfigurationData config = ConfigurationData.Deserialization(datas);
                            OnConfigurationNotify?.Invoke(this, new ConfigurationNotifyEventArgs(config));
                        }
                        break;
                    case CommCommand.NotifyCodes.DownloadNotify:
                        {
                            int id = CommCommand.GetTaskID(header);
                            DownloadNotifyData notifydata = DownloadNotifyData.Deserialization(datas);
                            OnDownloadNotify?.Invoke(this, new DownloadNotifyEventArgs(id, notifydata));
                        }
                        break;
                    case CommCommand.NotifyCodes.StartService:
                        {
                            OnStartServiceNotify?.Invoke(this, new EventArgs());
                        }
                        break;
                    case CommCommand.NotifyCodes.StopService:
                        {
                            OnStopServiceNotify?.Invoke(this, new EventArgs());
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Functions.DebugLog(ex.Message);
            }

            // Set after success and after failure alike, so PipeThreadFunc always moves on to a
            // new connection.
            ReadEndEvent.Set();
        }

        #region IDisposable Support
        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            // A second call returns here, because the first call sets PipeThread to null.
            if (this.PipeThread == null) return;

            if (disposing)
            {
                IsThreadExit = true;
                if (this.PipeThread != null)
                {
                    // The thread sees IsThreadExit within about 100 ms while waiting for a
                    // connection. If a read is in progress, it can take up to one second more.
                    while (this.PipeThread.IsAlive)
                    {
                        Thread.Sleep(100);
                    }
                    this.PipeThread = null;
                }
            }
        }

        #endregion

    }

    /// <summary>
    /// Carries a deserialized TaskData to the task-information handler.
    /// </summary>
    public class TaskInfoNotifyEventArgs : System.EventArgs
    {
        public TaskData Task;

        public TaskInfoNotifyEventArgs(TaskData task) : base()
        {
            this.Task = task;
        }
    }

    /// <summary>
    /// Pairs the task ID from the notification header with the condition deserialized from the
    /// payload.
    /// </summary>
    public class TaskConditionNotifyEventArgs : System.EventArgs
    {
        public int TaskID;
        public TaskConditionData TaskCondition;

        public TaskConditionNotifyEventArgs(int taskid, TaskConditionData condition) : base()
        {
            this.TaskID = taskid;
            this.TaskCondition = condition;
        }
    }

    /// <summary>
    /// Carries configuration data deserialized from a Configuration notification.
    /// </summary>
    public class ConfigurationNotifyEventArgs : System.EventArgs
    {
        public ConfigurationData Configuration;

        public ConfigurationNotifyEventArgs(ConfigurationData config) : base()
        {
            this.Configuration = config;
        }
    }

    /// <summary>
    /// DownloadID is filled from the header's task ID field by ReceiveCallBack.
    /// </summary>
    public class DownloadNotifyEventArgs : System.EventArgs
    {
        public int DownloadID;
        public DownloadNotifyData NotifyData;

        public DownloadNotifyEventArgs(int downloadID, DownloadNotifyData notify) : base()
        {
            this.DownloadID = downloadID;
            this.NotifyData = notify;
        }
    }

}
