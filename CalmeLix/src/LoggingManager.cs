/*
 * Writes trace output to a log file in the temp directory, named after the entry assembly, and
 * rotates it once it grows past Config.LogFileLimitSize. Init and Switching decide whether to
 * start fresh, append or rotate. ChangeHistoryLogFile renames the current file with its creation
 * time and prunes old copies down to Config.LogFileHistoryNums. Open builds the stream, writer and
 * Trace listener as one set, and LogClose tears that set down. Switching tells whether logging is
 * running by whether LogoutStream is null, so every close path must null these properties.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace CalmeLix
{
    public class LoggingManager : IDisposable
    {
        #region メンバー変数
        /// <summary>
        /// Open creates the stream, writer and listener together, and LogClose disposes and nulls
        /// them together.
        /// </summary>
        private FileStream LogoutStream { get; set; }
        private StreamWriter LogoutStreamWriter { get; set; }
        private TextWriterTraceListener LogoutListener { get; set; }
        public string LogFilePath { get;  private set; }
        #endregion

        /// <summary>
        /// Does nothing when Config.LogoutLevel is 0 or less, so LogFilePath stays unset until
        /// logging is first enabled.
        /// </summary>
        public void Init()
        {
            // ログ出力レベルが 0 の場合は出力処理をスキップ
            if (Config.LogoutLevel > 0) { 
                // Any exception here, whether from the path lookup, the rotation or Open, is
                // swallowed by the catch below, and logging stays off.
                try
                {
                    // ログファイルパスの作成
                    string appName;
                    appName = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location);
                    // For an entry assembly at C:\app\Foo.exe, the log becomes Foo.log in the
                    // user's temp directory.
                    LogFilePath = Path.Combine(Path.GetTempPath(), appName + ".log");

                    bool isNewLog = true;
                    bool isError = false;

                    // ログファイルの容量チェック
                    var fileInfo = new FileInfo(LogFilePath);
                    if (fileInfo.Exists)
                    {
                        // The size check is strict: a file exactly at the limit is appended to,
                        // not rotated.
                        if (fileInfo.Length > Config.LogFileLimitSize)
                        {
                            // 容量オーバー時ログ切り替え
                            if (ChangeHistoryLogFile() == false)
                            {
                                // If the rename fails, the oversized file is reopened for
                                // appending rather than lost.
                                isError = true;
                                // 切り替え失敗のため追記モードにする
                                isNewLog = false;
                            }
                        }
                        else
                        {
                            // 前回分のログに追記
                            isNewLog = false;
                        }
                    }

                    // Open(true) relies on no file existing at LogFilePath, either because there
                    // was none or because ChangeHistoryLogFile moved it away.
                    Open(isNewLog);

                    // The failure is reported only after Open, because the file listener does not
                    // exist until Open registers it.
                    if (isError) { 
                        Functions.TraceLog("--- ログファイルの切り替え失敗 ---");
                    }
                }
                catch (Exception)
                {
                    // ロガー初期化失敗
                    // ログの記録は諦める
                }
            }
        }

        // ログの出力開始処理
        // isNew : true なら新規、false なら XXX.logに追記
        private void Open(bool isNew)
        {
            // ログ出力用トレースリスナの追加
            LogoutStream = new FileStream(
                LogFilePath,
                isNew ? FileMode.CreateNew : FileMode.Append,
                FileAccess.Write,
                FileShare.ReadWrite
            );

            // The creation time is set explicitly because GetAddCreateDateFileName later builds
            // the history name from CreationTime.
            if (isNew)
            {
                File.SetCreationTime(LogFilePath, DateTime.Now);
            }
            // 書き込み位置を末尾に移動
            LogoutStream.Seek(0, SeekOrigin.End);

            // ログファイル出力ストリーム(マルチスレッド対応)
            LogoutStreamWriter = new StreamWriter(LogoutStream, Encoding.GetEncoding("shift_jis"));
            // AutoFlush writes each trace line to disk at once, and FileShare.ReadWrite lets other
            // readers open the file meanwhile.
            LogoutStreamWriter.AutoFlush = true;

            // トレースログ出力
            var fileListener = new TextWriterTraceListener(TextWriter.Synchronized(LogoutStreamWriter), "LogFile");
            // Each Open adds its listener, and LogClose removes it before disposing its writer.
            Trace.Listeners.Add(fileListener);
            // The reference is kept so LogClose can remove this exact listener.
            LogoutListener = fileListener;

            // The header is written only to a new file, so appended sessions do not repeat it.
            if (isNew)
            {
                // ヘッダ部出力
                Trace.WriteLine("Date Time\tSource File\tMethod\tLineNo");
            }
        }

        // 履歴ログファイルへの切り替え
        // 切り替えた場合 true を返します
        private bool ChangeHistoryLogFile()
        {
            // If no current file exists, newPath is null and the method still returns true, so
            // callers open a new file.
            bool isChanged = true;
            // Closing the current file comes first because the file cannot be renamed while it is
            // held open.
            Functions.TraceLog("--- ログファイルを切り替えた ---");
            // 既存ログファイルを閉じる
            LogClose();

            // 日時を付けたログファイル名取得
            string newPath = GetAddCreateDateFileName();
            if (newPath != null)
            {
                try
                {
                    // If the move throws, for example because the timestamped name already exists,
                    // the result is false and nothing is pruned.
                    File.Move(LogFilePath, newPath);
                }
                catch (Exception)
                {
                    isChanged = false;
                }

                // Example: with LogFileHistoryNums 3 and five history files, rmCnt is 2 and the
                // first two entries in sorted order are deleted.
                if (isChanged)
                {
                    // 設定以上のログファイルは消去する

                    // リストを古いファイルからリストを取得する
                    var historyFileList = GetLogHistoryFileList();

                    // 取得リストと出力履歴設定から削除ファイル情報を取得
                    int rmCnt = (historyFileList.Count()) - Config.LogFileHistoryNums;

                    // 古いログ順に取得したリストから履歴設定回数以下にする数を取得する
                    if (rmCnt > 0)
                    {
                        // リストから削除するファイルを取得
                        var rmFile = historyFileList.Take(rmCnt);

                        // ログ履歴ファイルを削除する
                        foreach (var data in rmFile)
                        {
                            try
                            {
                                // A history file that cannot be deleted is skipped and stays on
                                // disk.
                                File.Delete(data);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
            }

            return isChanged;
        }
        // 履歴ログファイルの更新日時情報を付加したパスを取得する
        #region ログファイルの更新日時情報を付加したパスを取得
        public string GetAddCreateDateFileName()
        {
            // 日時情報を付けたパスには _yyMMdd_HHmmss 形式で付けます
            string rtnPath = null;
            var  fileInfo = new FileInfo(LogFilePath);
            // The result is null when the current log file does not exist.
            if (fileInfo.Exists)
            {
                // ファイル名取得
                string changeLogName = Path.GetFileNameWithoutExtension(LogFilePath);
                // 日時情報を付けたファイルパスを作成する
                rtnPath = Path.Combine(Path.GetDirectoryName(LogFilePath)
                                     , changeLogName + "_" + fileInfo.CreationTime.ToString("yyMMdd_HHmmss") + ".log");
            }

            return rtnPath;
        }
        #endregion

        // 日時情報を付与したログファイルのリストを取得します。
        #region 日時情報を付与したログファイルのリストを取得
        public List<string> GetLogHistoryFileList()
        {
            // ソートが入ります
            string ChangeLogName = Path.GetFileNameWithoutExtension(LogFilePath);
            // The fixed-width yyMMdd_HHmmss suffix makes name order follow time order, so the
            // oldest files come first.
            return Directory.EnumerateFiles(Path.GetDirectoryName(LogFilePath), ChangeLogName + @"_*.log")
                                        .OrderBy(x => x).ToList();
        }
        #endregion

        #region ログ出力を終了する
        private void LogClose()
        {
            if (LogoutListener != null)
            {
                // The listener is removed before the writer is disposed, so no trace write reaches
                // a closed writer.
                Trace.Listeners.Remove(LogoutListener);
                // Each property is nulled after disposal, so repeated calls are harmless and
                // Switching can see that logging is stopped.
                LogoutListener = null;
            }
            if (LogoutStreamWriter != null)
            {
                LogoutStreamWriter.Dispose();
                LogoutStreamWriter = null;
            }
            if (LogoutStream != null)
            {
                LogoutStream.Dispose();
                LogoutStream = null;
            }
        }
        #endregion

        #region ログの出力先を切り替え
        /// <summary>
        /// ログの出力先を切り替える
        /// </summary>
        public void Switching()
        {
            // ログファイル出力中
            if (LogoutStream != null)
            {
                // The logging level is checked again here, because Config.LogoutLevel can change
                // while the file is open.
                if (Config.LogoutLevel > 0) { 
                    // ログファイルの容量チェック
                    if (LogoutStream.Length > Config.LogFileLimitSize) { 
                        // 指定サイズを越えていたら切り替え処理
                        if (ChangeHistoryLogFile())
                        {
                            // 切り替え成功
                            Open(true);
                        }
                        else
                        {
                            // 切り替え失敗
                            Open(false);
                            // After a failed rotation the old file is reopened for appending, and
                            // the failure is logged into it.
                            Functions.TraceLog("--- ログファイルの切り替え失敗 ---");
                        }
                    }
                }
                else
                {
                    // ログ出力レベルが 0 の場合は出力処理をスキップ
                    Functions.TraceLog("--- ログファイルを動的に閉じた ---");
                    // The closing message is written first, so it still reaches the file before
                    // the listener is removed.
                    LogClose();
                } 
            }
            else
            {
                // ログ出力処理が動いていない 且つ出力レベルが 0 以上ならログ出力処理を開始
                if (Config.LogoutLevel > 0)
                {
                    // ログ出力処理開始
                    Init();
                    // The message is logged only after Init, because the listener Init registers
                    // is what receives it.
                    Functions.TraceLog("--- ログファイルを動的に開いた ---");
                }
            }
        }
        #endregion

        #region Dispose メソッドの実装
        public void Dispose()
        {
            this.Dispose(true);
        }
        protected virtual void Dispose(bool disposing)
        {
            // A null writer means nothing is open, so there is nothing to release.
            if (LogoutStreamWriter == null)
            {
                return;
            }
            if (disposing)
            {
                LogClose();
            }
        }
        #endregion
    }
}
