/*
 * Writes a per-task report log through one background thread: callers enqueue WriteData items, and
 * the thread drains the queue in order and appends each to the file in UTF-16. The constructor
 * starts the thread and enqueues a create item first, which overwrites the file with a header
 * line. If creating the file fails, FilePath becomes null and later messages are dropped. Dispose
 * signals the thread, waits for it to finish draining, then releases the events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CalmeLix;

namespace TalreTix
{
    public class ReportFile : IDisposable
    {
        private string FilePath { get; set; }

        private Thread FileWriteThread { get; set; }

        /// <summary>
        /// UnicodeEncoding is UTF-16 little-endian; File.WriteAllText also writes its byte order
        /// mark when it creates the file.
        /// </summary>
        private System.Text.Encoding FileEncoding = new System.Text.UnicodeEncoding();

        /// <summary>
        /// Guarded by a lock on itself; an AutoResetEvent can merge several sets into one wake-up,
        /// so the thread drains the whole queue on each wake.
        /// </summary>
        private List<WriteData> WriteDataQueue = new List<WriteData>();
        private AutoResetEvent QueuePutEvent = new AutoResetEvent(false);
        private AutoResetEvent DisposeEvent = new AutoResetEvent(false);

        public ReportFile(int taskID)
        {
            FilePath = ReportFileName(taskID);
            FileWriteThread = new Thread(FileWriteThreadFunc);
            FileWriteThread.IsBackground = true;
            FileWriteThread.Start();

            // Queued before any message, so the header is written before the first report line.
            SetData(new WriteData { IsCreateFile = true });
        }

        public void WriteReport(string reportMessage)
        {
            // FilePath turns null only after creation fails on the writer thread, so messages
            // queued before that are dropped by the thread instead.
            if (FilePath != null)
            {
                SetData(new WriteData { Message = reportMessage });
            }
        }

        /// <summary>
        /// Deletion runs on a thread-pool task and returns at once; failures are only logged.
        /// </summary>
        public static void Delete(int taskID)
        {
            var filePath = ReportFileName(taskID);
            Task.Run(() =>
            {
                if (File.Exists(filePath))
                {
                    try
                    {
                        File.Delete(filePath);
                    }
                    catch (Exception e)
                    {
                        Functions.TraceLog("レポートファイル削除エラー " + filePath + " / " + e.Message);
                    }
                }
            });
        }

        public static string ReportFileName(int taskID)
        {
            // FileDownloadManager uses this name as its copy source, so both refer to the same
            // file for a task ID.
            return Path.Combine(Program.ProgramDataPath, string.Format("MiveLor_report_{0}.log", taskID));
        }

        private void SetData(WriteData data)
        {
            lock (WriteDataQueue)
            {
                WriteDataQueue.Add(data);
                QueuePutEvent.Set();
            }
        }

        private WriteData GetData()
        {
            WriteData data = null;
            lock (WriteDataQueue)
            {
                if (WriteDataQueue.Count > 0)
                {
                    data = WriteDataQueue[0];
                    WriteDataQueue.RemoveAt(0);
                }
            }
            return data;
        }

        private void FileWriteThreadFunc()
        {
            var handles = new WaitHandle[]
            {
                DisposeEvent,
                QueuePutEvent
            };
            // A dispose signal ends the loop once the queue has been drained, so every message
            // queued before Dispose is written.
            int signaled;
            do
            {
                // WaitAny returns 0 for DisposeEvent and 1 for QueuePutEvent; the queue is drained
                // in both cases.
                signaled = WaitHandle.WaitAny(handles);
                for (; ;)
                {
                    WriteData data = GetData();
                    if (data == null)
                    {
                        break;
                    }

                    // ファイル生成
                    if (data.IsCreateFile)
                    {
                        try
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                            // Overwrites any earlier contents with the header line.
                            File.WriteAllText(FilePath, "Date Time\tEvent ID" + Environment.NewLine, FileEncoding);
                        }
                        catch (Exception e)
                        {
                            Functions.TraceLog("レポートファイル作成エラー " + FilePath + " / " + e.Message);
                            FilePath = null;
                        }
                        continue;
                    }

                    if (FilePath == null)
                    {
                        continue;
                    }

                    try
                    {
                        // Continuation lines are indented with two tabs: "a\nb" becomes "a", a
                        // newline, then "\t\tb".
                        var reportMessage = data.Message.Replace("\n", Environment.NewLine + "\t\t");
                        File.AppendAllText(FilePath, data.Date + "\t" + reportMessage + Environment.NewLine, FileEncoding);
                    }
                    catch (Exception e)
                    {
                        Functions.TraceLog("レポートファイル書き込みエラー " + FilePath + " / " + e.Message);
                    }
                }
            } while (signaled != 0);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            // A null thread means Dispose already ran, so repeated calls do nothing.
            if (this.FileWriteThread == null)
            {
                return;
            }
            if (disposing)
            {
                this.DisposeEvent.Set();
                // Join returns only after the thread has drained the queue and left its loop, so
                // the events are disposed only once it no longer waits on them.
                this.FileWriteThread.Join();
                this.FileWriteThread = null;
                this.QueuePutEvent.Dispose();
                this.DisposeEvent.Dispose();
            }
        }

        public class WriteData
        {
            public bool IsCreateFile { get; set; }
            /// <summary>
            /// Set when the item is created, so the timestamp records when the message was queued,
            /// not when it was written.
            /// </summary>
            public DateTime Date { get; private set; } = DateTime.Now;
            public string Message { get; set; } = "";
            public WriteData()
            {
            }
        }
    }
}
