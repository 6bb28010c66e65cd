/*
 * Runs a named-pipe server on a background thread. The server accepts one client connection at a
 * time, reads a fixed-size command header plus optional extra data, and dispatches it by command
 * code to the handlers given to the constructor. It then writes back a length-prefixed response.
 * Each handler receives an EventArgs object whose pre-created ResponceData it fills, and that
 * object is what gets serialized back. The loop thread and the read callback share PipeStream and
 * ReadEndEvent: the loop resets the event before each read and waits on it, and the callback sets
 * it when done, so the next pipe instance is normally created only after the previous command was
 * handled. Dispose sets IsThreadExit and blocks until the thread ends, while SendNotify is a
 * separate static client path that writes one command to another pipe, retrying on connect
 * timeout.
 */
using System;
using System.IO.Pipes; //ADD 2021/10/14 クラウドバックアップ対応
using System.Reflection;
using System.Threading; //ADD 2021/10/14 クラウドバックアップ対応
using System.Threading.Tasks; //ADD 2024/01/04 ダウンロード対応
using System.Runtime;
using System.Security.Principal;
using CalmeLix;

namespace TalreTix
{
    /// <summary>
    /// サービスパイプサーバ
    /// </summary>
    public class CommServer : IDisposable
    {
        /// <summary>
        /// Each event is filled once from the matching constructor argument; if that argument is
        /// null the event stays null, and ReceiveCallBack then skips the command and sends no
        /// response for it.
        /// </summary>
        private event EventHandler<TaskEventArgs> OnTaskInfo;
        private event EventHandler<TaskRegistEventArgs> OnTaskRegist;
        private event EventHandler<TaskEventArgs> OnTaskRemove;
        private event EventHandler<TaskEventArgs> OnTaskStart;
        private event EventHandler<TaskEventArgs> OnTaskStop;

        /// <summary>
        /// Handlers for the query commands receive EventArgs with no request data; their result
        /// travels only in the Responce field.
        /// </summary>
        private event EventHandler<TaskInfoEventArgs> OnGetRunningTask;
        private event EventHandler<TaskInfoEventArgs> OnGetReadyTaskNums;
        private event EventHandler<SetCommonSettingsEventArgs> OnSetCommonSettings;
        private event EventHandler<GetConfigurationEventArgs> OnGetConfiguration; //ADD 2022/02/17 設定ファイル名パス取得コマンド追加

        private event EventHandler<TokenUpdateNotifyEventArgs> OnTokenUpdateNotify; //ADD 2021/10/14 トークン情報更新通知
        /// <summary>
        /// Token update and app log download take their input from the extra data after the header,
        /// report download uses both the header task ID and the extra data, and download stop uses
        /// only the header.
        /// </summary>
        private event EventHandler<ReportFileDownloadEventArgs> OnReportFileDownload; //ADD 2024/01/04 ダウンロード対応
        private event EventHandler<AppLogFileDownloadEventArgs> OnAppLogFileDownload; //ADD 2024/01/04 ダウンロード対応
        private event EventHandler<DownloadStopEventArgs> OnDownloadStop; //ADD 2024/01/04 ダウンロード対応
        private event EventHandler<ServiceRestartEventArgs> OnServiceRestart;

        /// <summary>
        /// サーバースレッド
        /// </summary>
        private Thread PipeThread { get; set; } //ADD 2021/10/14 クラウドバックアップ対応
        //サーバーパイプストリーム
        private NamedPipeServerStream PipeStream; //ADD 2021/10/14 クラウドバックアップ対応
        //パイプ受信1回完了イベント
        private ManualResetEvent ReadEndEvent; //ADD 2021/10/14 クラウドバックアップ対応
        //スレッド終了要求フラグ
        private bool IsThreadExit { get; set; } //ADD 2021/10/14 クラウドバックアップ対応
        //応答送信完了処理の排他用
        private object PipeStreamLock = new object();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CommServer(EventHandler<TaskEventArgs> OnTaskInfo,
                          EventHandler<TaskRegistEventArgs> OnTaskRegist,
                          EventHandler<TaskEventArgs> OnTaskRemove,
                          EventHandler<TaskEventArgs> OnTaskStart,
                          EventHandler<TaskEventArgs> OnTaskStop,
                          EventHandler<TaskInfoEventArgs> OnGetRunningTask,
                          EventHandler<TaskInfoEventArgs> OnGetReadyTaskNums,
                          EventHandler<SetCommonSettingsEventArgs> OnSetCommonSettings,
                          EventHandler<GetConfigurationEventArgs> OnGetConfiguration, //ADD 2022/02/17 設定ファイル名パス取得コマンド追加
                          EventHandler<TokenUpdateNotifyEventArgs> OnTokenUpdateNotify, //ADD 2021/10/14 トークン情報更新通知
                          EventHandler<ReportFileDownloadEventArgs> OnReportFileDownload, //ADD 2024/01/04 ダウンロード対応
                          EventHandler<AppLogFileDownloadEventArgs> OnAppLogFileDownload, //ADD 2024/01/04 ダウンロード対応
                          EventHandler<DownloadStopEventArgs> OnDownloadStop, //ADD 2024/01/04 ダウンロード対応
                          EventHandler<ServiceRestartEventArgs> OnServiceRestart)
        {
            //イベント登録
            this.OnTaskInfo += OnTaskInfo;
            this.OnTaskRegist += OnTaskRegist;
            this.OnTaskRemove += OnTaskRemove;
            this.OnTaskStart += OnTaskStart;
            this.OnTaskStop += OnTaskStop;
            this.OnGetRunningTask += OnGetRunningTask;
            this.OnGetReadyTaskNums += OnGetReadyTaskNums;
            this.OnSetCommonSettings += OnSetCommonSettings;
            this.OnGetConfiguration += OnGetConfiguration; //ADD 2022/02/17 設定ファイル名パス取得コマンド追加
            this.OnTokenUpdateNotify += OnTokenUpdateNotify; //ADD 2021/10/14 トークン情報更新通知
            this.OnReportFileDownload += OnReportFileDownload; //ADD 2024/01/04 ダウンロード対応
            this.OnAppLogFileDownload += OnAppLogFileDownload; //ADD 2024/01/04 ダウンロード対応
            this.OnDownloadStop += OnDownloadStop; //ADD 2024/01/04 ダウンロード対応
            this.OnServiceRestart += OnServiceRestart;

            //
            // サーバースレッド起動
            //
            PipeThread = new Thread(PipeThreadFunc);
            // As a background thread it does not keep the process alive; it is started inside the
            // constructor, after all events above have been registered, so handlers are in place
            // before the first client can connect.
            PipeThread.IsBackground = true;
            PipeThread.Start();
        }

        /// <summary>
        /// サービス通知送信スタティック関数
        /// </summary>
        /// <param name="data"></param>
        public static void SendNotify(CommCommand data)
        {
            // The first connect attempt uses the configured timeout, and each retry waits 100 ms
            // longer than the one before.
            int Timeout = Config.ServiceConnectTimeout;
            // Example: with a configured timeout of 500 the attempts use 500, 600, 700, 800, 900
            // and 1000 ms and then stop, six in all; a configured value of 1000 or more allows a
            // single attempt. A successful write, a "No Connect" result or any other exception
            // ends the loop at once.
            while (true)
            {
                // A fresh write-only client stream is created per attempt, on the local machine;
                // PipeThreadFunc serves a differently named pipe.
                NamedPipeClientStream comm = new NamedPipeClientStream(".", "MiveLorClientPipe", PipeDirection.Out);
                try
                {
                    comm.Connect(Timeout);
                    if (comm.IsConnected)
                    {
                        // The whole command buffer is written in one call; no reply is read
                        // because the stream is output only.
                        comm.Write(data.DataBuffer, 0, data.DataBuffer.Length);
                    }
                    else
                    {
                        Functions.DebugLog("No Connect");
                    }
                    break;
                }
                catch (Exception e)
                {
                    Functions.DebugLog(e.Message, "SendNotify");
                    if (e.HResult != -2147024775) // タイムアウト以外はリトライしない
                    {
                        break;
                    }
                }
                finally
                {
                    // Disposed on every path, including before a retry, so each attempt starts
                    // with a new stream.
                    comm.Dispose();
                }

                // リトライ
                if (Timeout >= 1000)
                {
                    break;
                }
                Timeout += 100;
            }
        }

        /// <summary>
        /// クライアント通信スレッド
        /// </summary>
        void PipeThreadFunc() //ADD 2021/10/14 クラウドバックアップ対応 6.0.0 関数追加
        {
            Functions.TraceLog("PipeThreadFunc Thread Start");

            //正常バイト数
            const int BUFFER_SIZE = CommCommand.CommandLength;

            // Created signalled; it is reset right before each read and set again at the end of
            // ReceiveCallBack, which is how the loop learns that a command was handled.
            ReadEndEvent = new ManualResetEvent(true);

            // One header buffer is reused for every connection; it is passed to BeginRead as the
            // async state, so ReceiveCallBack reads from this same array.
            byte[] buffer = new byte[BUFFER_SIZE];

            // The ACL exists on Windows only; elsewhere the pipe is created without one.
            PipeSecurity security = Environment.OSVersion.Platform == PlatformID.Win32NT ? new PipeSecurity() : null;
            // The rules deny the network logon SID full control, let Everyone read and write, and
            // give the account running this process full control.
            security?.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.NetworkSid, null), PipeAccessRights.FullControl, System.Security.AccessControl.AccessControlType.Deny));
            security?.AddAccessRule(new PipeAccessRule("Everyone", PipeAccessRights.ReadWrite, System.Security.AccessControl.AccessControlType.Allow));
            security?.AddAccessRule(new PipeAccessRule(WindowsIdentity.GetCurrent().User, PipeAccessRights.FullControl, System.Security.AccessControl.AccessControlType.Allow));

            //Thread Loop
            while (!IsThreadExit)
            {
                // A new server instance is created per connection and disposed at the end of each
                // iteration, which closes the client's side, so each connection carries one
                // command and at most one reply. Only one instance is allowed; the input buffer is
                // the header size plus 2036 bytes and the output buffer 1024 bytes.
                using (PipeStream = new NamedPipeServerStream("MiveLorServerPipe", PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous, BUFFER_SIZE + 2036, 1024, security))
                {
                    try
                    {
                        using (CancellationTokenSource cs = new CancellationTokenSource())
                        {
                            // The connection wait is polled every 100 ms so IsThreadExit is
                            // noticed; after cancelling, the next Wait with the same token throws
                            // OperationCanceledException, which the empty catch below absorbs.
                            Task wait = PipeStream.WaitForConnectionAsync(cs.Token);
                            while (!wait.Wait(100, cs.Token))
                            {
                                if (IsThreadExit)
                                {
                                    cs.Cancel(true);
                                }
                            }
                        }
                    }
                    catch (Exception) { } //ADD 2024/01/04 待ち受けタイムアウトを握りつぶしておかないと、中断した場合に OperationCanceledException が発生して終了しなくなってしまう

                    // 接続できなかったときは読まない
                    if (!IsThreadExit && PipeStream.IsConnected)
                    {
                        // Reset just before BeginRead so that the callback's Set marks this read
                        // and not an earlier one.
                        ReadEndEvent.Reset();
                        // The callback runs on a pool thread and does all further reads, the
                        // dispatch and the reply. The wait below gives it one second; if the read
                        // has completed by then, the loop waits without limit for the callback,
                        // while a read still pending after one second lets the loop leave and
                        // dispose the pipe.
                        IAsyncResult readResult = PipeStream.BeginRead(buffer, 0, buffer.Length, new AsyncCallback(ReceiveCallBack), buffer);
                        // 受信したコマンドは、処理して応答を返し終わるまでこのパイプで待つ
                        if (!ReadEndEvent.WaitOne(1000) && readResult.IsCompleted) ReadEndEvent.WaitOne();
                    }
                }
            }

            Functions.TraceLog("PipeThreadFunc Thread Exit");
        }

        /// <summary>
        /// パイプ 受信 コールバック
        /// </summary>
        void ReceiveCallBack(IAsyncResult ar) //ADD 2021/10/14 クラウドバックアップ対応 6.0.0 関数追加
        {
            try
            {
                // EndRead returns how many header bytes arrived; anything short of the full header
                // length, including 0 when the client closed the pipe, aborts the command without
                // a reply.
                int size = PipeStream.EndRead(ar);
                byte[] buffer = (byte[])ar.AsyncState;
                if (size < buffer.Length) throw new Exception("コマンドを受信できなかった");

                //追加で受け取るデータ長
                byte[] data_buffer = null;
                // GetDataLength is treated as the whole message length, so subtracting the header
                // bytes leaves the extra data still to read. Example: a total of 120 with a
                // 40-byte header gives 80 extra bytes; a total equal to the header size gives 0,
                // and data_buffer stays null.
                int data_length = CommCommand.GetDataLength(buffer) - size;

                //追加で受け取るデータありの場合
                if (data_length > 0)
                {
                    data_buffer = new byte[data_length];

                    // Written by the read callback and checked here after the wait, so it tells
                    // how many extra bytes actually arrived.
                    int received = 0;
                    using ManualResetEvent OptReadEvent = new ManualResetEvent(false);
                    // The first read is asynchronous so that it can be bounded by the one-second
                    // wait below; the callback then reads any remainder synchronously.
                    PipeStream.BeginRead(data_buffer, 0, data_buffer.Length, new AsyncCallback((x) =>
                    {
                        try
                        {
                            // 分かれて届いた残りも読み、全部受け取ったら知らせる
                            for (int count = received = PipeStream.EndRead(x); count > 0 && received < data_length; received += count)
                            {
                                // Trace: for 80 expected bytes, EndRead may return 50, this Read
                                // then returns 30 and received reaches 80, ending the loop; a Read
                                // returning 0 also ends it, leaving received short.
                                count = PipeStream.Read(data_buffer, received, data_length - received);
                            }
                            // Signalled only after the loop finishes; an exception in the reads
                            // leaves it unset, so the wait below times out and the command is
                            // dropped.
                            OptReadEvent.Set();
                        }
                        catch (Exception) { } //ADD 2024/01/04 待ち受けタイムアウトを握りつぶしておかないと、中断した場合に OperationCanceledException が発生して終了しなくなってしまう
                    }), null);
                    // 全部届かなかったコマンドは実行しない
                    if (!OptReadEvent.WaitOne(1000) || received < data_length) throw new Exception("追加データを受信できなかった");
                }

                // Stays null for an unknown command code or for a command whose event has no
                // handler, and then no reply is written.
                ResponceData responce = null;

                //受信データから処理を行う
                CommCommand.CommandCodes cmdcode = CommCommand.GetCommandCode(buffer);
                // Each case builds its EventArgs from the header task ID or from the extra data,
                // raises the event synchronously on this callback thread and takes ev.Responce as
                // the reply; a handler that sets Responce to null suppresses the reply.
                switch (cmdcode)
                {
                    case CommCommand.CommandCodes.TaskInfo:
                        if (OnTaskInfo != null)
                        {
                            //
                            // タスク情報取得
                            //
                            TaskEventArgs ev = new TaskEventArgs(CommCommand.GetTaskID(buffer));
                            OnTaskInfo(this, ev);
                            responce = ev.Responce;
                        }
                        break;

                    case CommCommand.CommandCodes.TaskRegist:
                        // The task definition to register comes from the extra data through
                        // TaskData.Deserialization.
                        if (OnTaskRegist != null)
                        {
                            //
                            // タスク登録
                            //
                            TaskRegistEventArgs ev = new TaskRegistEventArgs(TaskData.Deserialization(data_buffer));
                            OnTaskRegist(this, ev);
                            responce = ev.Responce;
                        }
                        break;

                    case CommCommand.CommandCodes.TaskRemove:
                        if (OnTaskRemove != null)
                        {
                            //
                            // タスク削除
                            //
                            TaskEventArgs ev = new TaskEventArgs(CommCommand.GetTaskID(buffer));
                            OnTaskRemove(this, ev);
                            responce = ev.Responce;
                        }
                        break;

                    case CommCommand.CommandCodes.TaskStart:
                        if (OnTaskStart != null)
                        {
                            //
                            // 即時実行
                            //
                            TaskEventArgs ev = new TaskEventArgs(CommCommand.GetTaskID(buffer));
                            OnTaskStart(this, ev);
                            responce = ev.Responce;
                        }
                        break;

                    case CommCommand.CommandCodes.TaskStop:
                        if (OnTaskStop != null)
                        {
                            //
                            // 中断
                            //
                            TaskEventArgs ev = new TaskEventArgs(CommCommand.GetTaskID(buffer));
                            OnTaskStop(this, ev);
                            responce = ev.Responce;
                        }
                        break;

                    case CommCommand.CommandCodes.GetRunningTask:
                        if (OnGetRunningTask != null)
                        {
                            //
                            // 実行中のタスクの情報取得
                            //
                            TaskInfoEventArgs ev = new TaskInfoEventArgs();
                            OnGetRunningTask(this, ev);
                            responce = ev.Responce;
                        }
                        break;

                    case CommCommand.CommandCodes.GetReadyTaskNums:
                        if (OnGetReadyTaskNums != null)
                        {
                            //
                            // 実行待ちタスク数取得
                            //
                            TaskInfoEventArgs ev = new TaskInfoEventArgs();
                            OnGetReadyTaskNums(this, ev);
                            responce = ev.Responce;
                        }
                        break;

                    case CommCommand.CommandCodes.GetServiceVersion:
                        //
                        // バージョン取得
                        //
                        AssemblyFileVersionAttribute ver = (AssemblyFileVersionAttribute)System.Attribute.GetCustomAttribute(Assembly.GetEntryAssembly(), typeof(AssemblyFileVersionAttribute));
                        // Answered here without any handler: the file version attribute of the
                        // entry assembly becomes the reply message.
                        responce = new ResponceData();
                        responce.Message = ver.Version;
                        break;

                    case CommCommand.CommandCodes.SetCommonSettings:
                        if (OnSetCommonSettings != null)
                        {
                            //
                            // 共通設定登録
                            //
                            SetCommonSettingsEventArgs ev = new SetCommonSettingsEventArgs(CommonSettings.Deserialization(data_buffer));
                            OnSetCommonSettings(this, ev);
                            responce = ev.Responce;
                        }
                        break;

                    case CommCommand.CommandCodes.GetConfiguration: //ADD 2022/02/17 設定ファイル名パス取得コマンド追加
                        if (OnGetConfiguration != null)
                        {
                            //
                            // 設定ファイル名パス取得
                            //
                            GetConfigurationEventArgs ev = new GetConfigurationEventArgs();
                            OnGetConfiguration(this, ev);
                            responce = ev.Responce;
                        }
                        break;

                    case CommCommand.CommandCodes.TokenUpdateNotify: //ADD 2021/10/14 トークン情報更新通知
                        if (OnTokenUpdateNotify != null)
                        {
                            //
                            // トークン情報更新通知
                            //
                            TokenUpdateNotifyEventArgs ev = new TokenUpdateNotifyEventArgs(new Guid(System.Text.Encoding.ASCII.GetString(data_buffer)));
                            // The extra data carries the GUID as ASCII text; the Guid string
                            // constructor throws on malformed text, and the outer catch then drops
                            // the command.
                            OnTokenUpdateNotify(this, ev);
                            responce = ev.Responce;
                        }
                        break;

                    case CommCommand.CommandCodes.ReportFileDownload: //ADD 2024/01/04 ダウンロード対応
                        if (OnReportFileDownload != null)
                        {
                            //
                            // ダウンロード対応 報告書ファイルのダウンロード
                            //
                            string path = System.Text.Encoding.Unicode.GetString(data_buffer);
                            // The file path arrives as UTF-16 text in the extra data, while the
                            // task ID comes from the header.
                            ReportFileDownloadEventArgs ev = new ReportFileDownloadEventArgs(CommCommand.GetTaskID(buffer), path);
                            OnReportFileDownload(this, ev);
                            responce = ev.Responce;
                        }
                        break;

                    case CommCommand.CommandCodes.AppLogFileDownload: //ADD 2024/01/04 ダウンロード対応
                        if (OnAppLogFileDownload != null)
                        {
                            //
                            // ダウンロード対応 アプリログファイルのダウンロード
                            //
                            AppLogFileDownloadEventArgs ev = new AppLogFileDownloadEventArgs(System.Text.Encoding.Unicode.GetString(data_buffer));
                            // Only the extra data is used here, decoded as UTF-16 into the log
                            // file path.
                            OnAppLogFileDownload(this, ev);
                            responce = ev.Responce;
                        }
                        break;

                    case CommCommand.CommandCodes.DownloadStop: //ADD 2024/01/04 ダウンロード対応
                        if (OnDownloadStop != null)
                        {
                            //
                            // ダウンロード対応 報告書ファイルのダウンロードキャンセル
                            //
                            DownloadStopEventArgs ev = new DownloadStopEventArgs(CommCommand.GetTaskID(buffer));
                            // The header's task ID field is passed on as the ID of the download to
                            // cancel.
                            OnDownloadStop(this, ev);
                            responce = ev.Responce;
                        }
                        break;

                    case CommCommand.CommandCodes.ServiceRestart: //ADD 2024/02/15 サービス再起動
                        if (OnServiceRestart != null)
                        {
                            //
                            // サービス再起動
                            //
                            ServiceRestartEventArgs ev = new ServiceRestartEventArgs();
                            OnServiceRestart(this, ev);
                            responce = ev.Responce;
                        }
                        break;
                }

                //レスポンスが存在する場合
                if (responce != null)
                {
                    //レスポンスをシリアライズ
                    byte[] responce_buffer = responce.Serialization();

                    // Frame layout: a 4-byte length followed by the serialized response, and the
                    // length counts itself. Example: a 20-byte serialized response gives
                    // responce_size 24, a prefix value of 24, and 24 bytes written; the array's
                    // final extra byte is not sent.
                    int responce_size = sizeof(UInt32) + responce_buffer.Length;
                    byte[] responce_data = new byte[responce_size + 1];

                    int pos = 0;

                    //データ長
                    pos = 0;
                    // pos is passed by reference, and the copy below starts at pos as SetUInt32
                    // leaves it.
                    CommCommand.SetUInt32(responce_data, ref pos, (UInt32)(sizeof(UInt32) + responce_buffer.Length));

                    //レスポンスをコピー
                    System.Buffer.BlockCopy(responce_buffer, 0, responce_data, pos, responce_buffer.Length);

                    // The write is started asynchronously and then waited for up to one second, so
                    // the reply can go out before ReadEndEvent lets the loop dispose the pipe.
                    IAsyncResult writeResult = PipeStream.BeginWrite(responce_data, 0, responce_size, new AsyncCallback((x) =>
                    {
                        try
                        {
                            // EndWrite runs under PipeStreamLock and only while the stream still
                            // reports a connection; any exception from it is only logged.
                            lock (PipeStreamLock)
                            {
                                if (PipeStream != null && PipeStream.IsConnected)
                                    PipeStream.EndWrite(x);
                            }
                        }
                        catch (Exception ex)
                        {
                            Functions.DebugLog("応答送信 / " + ex.Message, "ReceiveCallBack");
                        }
                    }), null);
                    // 応答を送り終えてからパイプを閉じる
                    writeResult.AsyncWaitHandle.WaitOne(1000);
                }
            }
            catch (Exception exc)
            {
                // Short reads, incomplete extra data, parse errors and handler exceptions all end
                // here with a debug log and no reply.
                Functions.DebugLog("例外発生" + exc.Message, "ReceiveCallBack");
            }

            // Set after both success and a logged failure, so the pipe thread can move on to a new
            // connection.
            ReadEndEvent.Set();
        }

        /// <summary>
        /// IDispose
        /// </summary>
        public void Dispose() // COMLOCK 2021/10/14 クラウドバックアップ対応
        {
            // Only Dispose(true) is ever called; the class has no finalizer.
            Dispose(true);
        }
        /// <summary>
        /// Dispose(bool disposing)
        /// </summary>
        /// <param name="disposing">
        /// true : Dispose
        /// false : ファイナライザ
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // A null PipeThread means Dispose already ran, so a second call returns at once.
            if (PipeThread == null)
            {
                return;
            }

            if (disposing)
            {
                // The pipe thread reads this flag in its 100 ms connection poll and in its loop
                // condition; a command already being handled is finished first.
                IsThreadExit = true;

                if (PipeThread != null)
                {
                    // Blocks the caller, polling every 100 ms, until the thread leaves its loop;
                    // that can last as long as a command in progress takes.
                    while (PipeThread.IsAlive)
                        Thread.Sleep(100);

                    PipeThread = null;
                }
            }
        }
    }

    /// <summary>
    /// 共通タスクParam
    /// </summary>
    public class TaskEventArgs : EventArgs
    {
        /// <summary>
        /// TaskID is read from the command header for the task info, remove, start and stop
        /// commands.
        /// </summary>
        public int TaskID;
        public ResponceData Responce;

        public TaskEventArgs(int taskid)
        {
            TaskID = taskid;
            // Each EventArgs here starts with an empty ResponceData, so a command whose handler
            // runs gets a reply unless the handler replaces it with null.
            Responce = new ResponceData();
        }
    }

    /// <summary>
    /// タスク情報
    /// </summary>
    public class TaskInfoEventArgs : EventArgs
    {
        public ResponceData Responce;

        public TaskInfoEventArgs()
        {
            Responce = new ResponceData();
        }
    }

    /// <summary>
    /// タスク登録Param
    /// </summary>
    public class TaskRegistEventArgs : EventArgs
    {
        /// <summary>
        /// Holds whatever TaskData.Deserialization produced from the extra data.
        /// </summary>
        public TaskData Task;
        public ResponceData Responce;

        public TaskRegistEventArgs(TaskData task)
        {
            Task = task;
            Responce = new ResponceData();
        }
    }
    /// <summary>
    /// 共通設定Param
    /// </summary>
    public class SetCommonSettingsEventArgs : EventArgs
    {
        /// <summary>
        /// Holds whatever CommonSettings.Deserialization produced from the extra data.
        /// </summary>
        public CommonSettings Settings;
        public ResponceData Responce;

        public SetCommonSettingsEventArgs(CommonSettings settings)
        {
            Settings = settings;
            Responce = new ResponceData();
        }
    }
    
    /// <summary>
    /// 設定ファイル名パス取得
    /// </summary>
    public class GetConfigurationEventArgs : EventArgs
    {
        public ResponceData Responce;

        public GetConfigurationEventArgs()
        {
            Responce = new ResponceData();
        }
    }

    /// <summary>
    /// トークン情報更新通知Param
    /// </summary>
    public class TokenUpdateNotifyEventArgs : EventArgs //ADD 2021/10/14 トークン情報更新通知
    {
        /// <summary>
        /// Parsed from the ASCII GUID text in the extra data.
        /// </summary>
        public Guid TokenInfoGuid;
        public ResponceData Responce;

        public TokenUpdateNotifyEventArgs(Guid guid)
        {
            TokenInfoGuid = guid;
            Responce = new ResponceData();
        }
    }

    /// <summary>
    /// 報告書ファイルダウンロードParam
    /// </summary>
    public class ReportFileDownloadEventArgs : EventArgs //ADD 2024/01/04 報告書ダウンロード対応
    {
        public int TaskID;
        /// <summary>
        /// Decoded from the extra data as UTF-16 text.
        /// </summary>
        public string DownloadFilePath;
        public ResponceData Responce;

        public ReportFileDownloadEventArgs(int taskid, string filepath)
        {
            TaskID = taskid;
            DownloadFilePath = filepath;
            Responce = new ResponceData();
        }
    }

    /// <summary>
    /// アプリログファイルダウンロードParam
    /// </summary>
    public class AppLogFileDownloadEventArgs : EventArgs //ADD 2024/01/04 アプリログダウンロード対応
    {
        public string DownloadFilePath;
        public ResponceData Responce;

        public AppLogFileDownloadEventArgs(string filepath)
        {
            DownloadFilePath = filepath;
            Responce = new ResponceData();
        }
    }

    /// <summary>
    /// ダウンロード中断Param
    /// </summary>
    public class DownloadStopEventArgs : EventArgs //ADD 2024/01/04 ダウンロードキャンセル対応
    {
        /// <summary>
        /// Filled from the header's task ID field.
        /// </summary>
        public int DownloadID;
        public ResponceData Responce;

        public DownloadStopEventArgs(int downloadID)
        {
            DownloadID = downloadID;
            Responce = new ResponceData();
        }
    }

    /// <summary>
    /// サービス再起動要求
    /// </summary>
    public class ServiceRestartEventArgs : EventArgs
    {
        /// <summary>
        /// The restart request carries no data; only the handler's reply is returned.
        /// </summary>
        public ResponceData Responce;

        public ServiceRestartEventArgs()
        {
            Responce = new ResponceData();
        }
    }
}
