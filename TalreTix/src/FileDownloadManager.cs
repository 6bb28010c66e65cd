/*
 * Runs report-file copies and log-file zip jobs on background tasks, each known by an int ID that
 * the starting method returns at once. Every job registers its own AutoResetEvent in StopEventDic
 * under a lock; DownloadStop and DownloadAllStop set it, and the worker polls it between blocks or
 * files. While a job runs, a 200 ms timer pushes Ongoing notifications with the current progress
 * through CommServer.SendNotify. When the work ends, the worker removes and disposes its event and
 * sends one final notification carrying Complate, Abort or Error; partial output is deleted on
 * abort or error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CalmeLix;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using System.Timers;

namespace TalreTix
{
    public class FileDownloadManager
    {
        /// <summary>
        /// Read and incremented only inside lock (StopEventDic), so concurrent starts get distinct
        /// IDs; the first job gets 0.
        /// </summary>
        private int NextDownloadID { get; set; }

        // ダウンロードID
        private Dictionary<int, AutoResetEvent> StopEventDic = new Dictionary<int, AutoResetEvent>();

        /// <summary>
        /// ファイルダウンロード
        /// </summary>
        public int ReportFileDownload(int taskID, string downloadPath)
        {
            int downloadID;
            AutoResetEvent ev;
            // Allocation and registration share one lock, so DownloadStop can find the event as
            // soon as the ID is returned.
            lock (StopEventDic)
            {
                downloadID = NextDownloadID++;
                ev = new AutoResetEvent(false); ;
                StopEventDic.Add(downloadID, ev);
            }

            Task.Run(() =>
            {
                // The source path comes from ReportFile.ReportFileName, so the copy reads the
                // report file written for this task ID.
                FileCopy(ReportFile.ReportFileName(taskID), downloadPath, downloadID, ev);
            });
            return downloadID;
        }

        /// <summary>
        /// Copies srcfile to distfile in 4 KB blocks, checking abortEvent before each block and
        /// updating the percent done that the timer reports.
        /// </summary>
        private void FileCopy(string srcfile, string distfile, int downloadID, AutoResetEvent abortEvent)
        {
            // If the source file does not exist, no copy is attempted and the final notification
            // reports Error.
            DownloadNotifyData.DownloadNotifyStatus status = DownloadNotifyData.DownloadNotifyStatus.Complate;
            int progress = 0;
            string message = "";
            if (File.Exists(srcfile))
            {
                System.Timers.Timer tm = null;
                try
                {
                    //notify Start
                    status = DownloadNotifyData.DownloadNotifyStatus.Ongoing;
                    // Every 200 ms the Elapsed handler runs on a thread-pool thread and sends the
                    // captured status and progress locals as they stand at that moment.
                    tm = new System.Timers.Timer(200);
                    tm.Elapsed += (_, __) =>
                    {
                        CommServer.SendNotify(new DownloadNotify(downloadID, new DownloadNotifyData(status, progress, "")));
                    };
                    tm.Start();

                    // 読み取り専用フラグがあれば削除しておく
                    try
                    {
                        // Clearing ReadOnly lets FileMode.Create below open an existing
                        // destination; a missing destination throws here and is ignored.
                        FileAttributes dstAttr = File.GetAttributes(distfile);
                        if ((dstAttr & FileAttributes.ReadOnly) != 0)
                        {
                            File.SetAttributes(distfile, dstAttr & ~FileAttributes.ReadOnly);
                        }
                    }
                    catch (Exception) { }


                    FileInfo srcInfo = new FileInfo(srcfile);
                    const int blockSize = 1024 * 4;
                    byte[] data = new byte[blockSize];
                    long sizeToCopy = srcInfo.Length;

                    using (FileStream fsIn = new FileStream(srcfile, FileMode.Open))
                    using (FileStream fsOut = new FileStream(distfile, FileMode.Create))
                    {
                        // An empty source skips the loop, leaving progress at 0 and the result
                        // Complate.
                        while (sizeToCopy > 0L)
                        {
                            // WaitOne(0) polls without blocking; a set event breaks out with bytes
                            // still remaining, which selects the Abort branch below.
                            if (abortEvent.WaitOne(0))
                            {
                                break;
                            }

                            int bytesToRead = (int)Math.Min(sizeToCopy, blockSize);
                            int bytesRead = fsIn.Read(data, 0, bytesToRead);
                            if (bytesRead > 0)
                            {
                                fsOut.Write(data, 0, bytesRead);
                                sizeToCopy -= bytesRead;
                            }
                            // Example: a 10000-byte source after one 4096-byte block gives (4096 *
                            // 100) / 10000 = 40.
                            progress = (int)(((srcInfo.Length - sizeToCopy) * 100) / srcInfo.Length);
                        }
                    }
                    // Stops the periodic Ongoing notifications before the final status is chosen.
                    tm.Stop();
                    // Bytes left over mean the loop ended through the abort check, so the partial
                    // destination is deleted.
                    if (sizeToCopy != 0)
                    {
                        //中断
                        status = DownloadNotifyData.DownloadNotifyStatus.Abort;
                        try
                        {
                            File.Delete(distfile);
                        }
                        catch (Exception) { }
                    }
                    else
                    {
                        status = DownloadNotifyData.DownloadNotifyStatus.Complate;

                        // 作成日時・更新日時・属性を復元する
                        try
                        {
                            // Times and attributes are copied after both streams are closed; a
                            // failure here is ignored and the result stays Complate.
                            File.SetLastWriteTime(distfile, srcInfo.LastWriteTime);
                            File.SetLastAccessTime(distfile, srcInfo.LastAccessTime);
                            File.SetCreationTime(distfile, srcInfo.CreationTime);
                            File.SetAttributes(distfile, srcInfo.Attributes);
                        }
                        catch (Exception) { }
                    }
                }
                catch (Exception e)
                {
                    // Any exception in the copy deletes the partial destination, logs the message
                    // and reports Error with that message.
                    try
                    {
                        File.Delete(distfile);
                    }
                    catch (Exception) { }
                    Functions.TraceLog("ファイルダウンロードエラー" + "\t" + e.Message);
                    status = DownloadNotifyData.DownloadNotifyStatus.Error;
                    message = e.Message;
                }
                finally
                {
                    // tm is still null when the exception came before the timer was created.
                    if (tm != null)
                    {
                        tm.Stop();
                        tm.Dispose();
                        tm = null;
                    }
                }
            }
            else
            {
                status = DownloadNotifyData.DownloadNotifyStatus.Error;
                message = "報告書ファイルがありません。";
            }
            // Removing the entry under the same lock that DownloadStop and DownloadAllStop take
            // means no stop request can Set the event after it is disposed.
            lock (StopEventDic)
            {
                StopEventDic.Remove(downloadID);
                abortEvent.Dispose();
            }
            // Sent once per job after cleanup, whatever the outcome; progress holds the last
            // computed percentage.
            CommServer.SendNotify(new DownloadNotify(downloadID, new DownloadNotifyData(status, progress, message)));
        }

        /// <summary>
        /// アプリログファイルダウンロード
        /// </summary>
        public int AppLogFileDownload(LoggingManager logMan, string downloadPath)
        {
            int downloadID;
            AutoResetEvent ev;
            lock (StopEventDic)
            {
                downloadID = NextDownloadID++;
                ev = new AutoResetEvent(false); ;
                StopEventDic.Add(downloadID, ev);
            }

            Task.Run(() =>
            {
                // The current log is copied to the name from GetAddCreateDateFileName before the
                // history list is taken, and that copy is deleted after zipping; copy failures are
                // ignored and zipping goes ahead.
                var curLogFilePath = logMan.GetAddCreateDateFileName();
                try
                {
                    if (File.Exists(logMan.LogFilePath))
                    {
                        File.Copy(logMan.LogFilePath, curLogFilePath);
                    }
                }
                catch (Exception) { }

                List<string> fileList = logMan.GetLogHistoryFileList();
                FileZip(fileList, downloadPath, downloadID, ev);

                try
                {
                    if (File.Exists(curLogFilePath))
                    {
                        File.Delete(curLogFilePath);
                    }
                }
                catch (Exception) { }
            });
            return downloadID;
        }

        /// <summary>
        /// Writes each listed file into a new zip at distfile under its bare file name, checking
        /// abortEvent before each entry; progress is the share of files added.
        /// </summary>
        private void FileZip(List<string> logFiles, string distfile, int downloadID, AutoResetEvent abortEvent)
        {
            // With an empty list nothing is written and the final notification reports Complate
            // with progress 0.
            DownloadNotifyData.DownloadNotifyStatus status = DownloadNotifyData.DownloadNotifyStatus.Complate;
            int progress = 0;
            string message = "";

            // 対象ファイルがある場合だけ実施する
            if (logFiles.Count > 0)
            {
                System.Timers.Timer tm = null;
                try
                {
                    //notify Start
                    status = DownloadNotifyData.DownloadNotifyStatus.Ongoing;
                    tm = new System.Timers.Timer(200);
                    tm.Elapsed += (_, __) =>
                    {
                        CommServer.SendNotify(new DownloadNotify(downloadID, new DownloadNotifyData(status, progress, "")));
                    };
                    tm.Start();

                    // 読み取り専用フラグがあれば削除しておく
                    try
                    {
                        FileAttributes dstAttr = File.GetAttributes(distfile);
                        if ((dstAttr & FileAttributes.ReadOnly) != 0)
                        {
                            File.SetAttributes(distfile, dstAttr & ~FileAttributes.ReadOnly);
                        }
                    }
                    catch (Exception) { }

                    // Counts added entries; the ZipArchive disposes the FileStream it wraps when
                    // its using block ends, which completes the archive before the delete or
                    // completion below.
                    int zipCount = 0;
                    // 既にあるファイルは、報告書のコピーと同じく上書きする
                    using (ZipArchive archive = new ZipArchive(new FileStream(distfile, FileMode.Create), ZipArchiveMode.Create))
                    {
                        foreach (var file in logFiles)
                        {
                            if (abortEvent.WaitOne(0))
                            {
                                break;
                            }

                            // Folder parts of the path are dropped, so entries sit at the top
                            // level of the archive.
                            var entryname = Path.GetFileName(file);
                            // 入力
                            archive.CreateEntryFromFile(file, entryname, CompressionLevel.Optimal);
                            zipCount++;
                            // Example: with 3 files, after the second entry progress is (2 * 100)
                            // / 3 = 66.
                            progress = (zipCount * 100) / logFiles.Count;
                        }
                    }
                    tm.Stop();
                    // Fewer entries than files means the abort check broke the loop, and the
                    // incomplete zip is deleted.
                    if (zipCount != logFiles.Count)
                    {
                        //中断
                        status = DownloadNotifyData.DownloadNotifyStatus.Abort;
                        try
                        {
                            File.Delete(distfile);
                        }
                        catch (Exception) { }
                    }
                    else
                    {
                        status = DownloadNotifyData.DownloadNotifyStatus.Complate;
                    }

                }
                catch (Exception e)
                {
                    try
                    {
                        File.Delete(distfile);
                    }
                    catch (Exception) { }
                    Functions.TraceLog("ファイル圧縮エラー" + "\t" + e.Message);
                    status = DownloadNotifyData.DownloadNotifyStatus.Error;
                    message = e.Message;
                }
                finally
                {
                    if (tm != null)
                    {
                        tm.Stop();
                        tm.Dispose();
                        tm = null;
                    }
                }
            }
            // Removal and disposal under the shared lock keep stop requests from reaching a
            // disposed event.
            lock (StopEventDic)
            {
                StopEventDic.Remove(downloadID);
                abortEvent.Dispose();
            }
            CommServer.SendNotify(new DownloadNotify(downloadID, new DownloadNotifyData(status, progress, message)));
        }

        /// <summary>
        /// ダウンロード中止
        /// </summary>
        /// <param name="downloadID"></param>
        public void DownloadStop(int downloadID)
        {
            // An unknown or already finished ID makes the indexer throw KeyNotFoundException,
            // which is swallowed, so the call then does nothing.
            try
            {
                lock (StopEventDic)
                {
                    StopEventDic[downloadID].Set();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// 全ダウンロード中止
        /// </summary>
        public void DownloadAllStop()
        {
            // Sets every registered event; each worker sees it at its next check and finishes with
            // Abort, or with Complate if it had already passed its last check.
            lock (StopEventDic)
            {
                foreach (var kv in StopEventDic)
                {
                    kv.Value.Set();
                }
            }
        }
    }
}
