/*
 * Writes tab-separated trace lines, encrypts short strings with machine-scoped DPAPI, and times
 * actions. TraceLog and DebugLog check Config.LogoutLevel and both end in WriteLog, which sends
 * the timestamp, caller file name, member, line and text through Trace, so the output goes to
 * whatever Trace listeners are configured. The compiler fills the caller-info parameters at the
 * outermost call, and each wrapper passes them on explicitly, so the logged location is the
 * original caller's. Encrypt and Decrypt are inverse Base64 wrappers over ProtectedData.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;

namespace CalmeLix
{
    /// <summary>
    /// 共通関数
    /// </summary>
    public static class Functions
    {
        /// <summary>
        /// トレースログ出力 (LogoutLevel 1 以上)
        /// </summary>
        public static void TraceLog(string message, string title = "", [CallerFilePath] string path = "", [CallerMemberName] string name = "", [CallerLineNumber] int line = 0)
        {
            // Level 0 silences everything, and levels 1 and 2 both reach WriteLog, so trace output
            // is a subset of debug output.
            if (Config.LogoutLevel > 0)
            {
                WriteLog(message, title, path, name, line);
            }
        }

        /// <summary>
        /// デバッグログ出力 (LogoutLevel 2 以上)
        /// </summary>
        public static void DebugLog(string message, string title = "", [CallerFilePath] string path = "", [CallerMemberName] string name = "", [CallerLineNumber] int line = 0)
        {
            if (Config.LogoutLevel > 1)
            {
                WriteLog(message, title, path, name, line);
            }
        }

        /// <summary>
        /// ダンプ出力 (LogoutLevel 2 以上)
        /// </summary>
        public static void DumpLog(string text, [CallerFilePath] string path = "", [CallerMemberName] string name = "", [CallerLineNumber] int line = 0)
        {
            // Passing path, name and line on keeps DumpLog's caller as the logged location; if
            // DebugLog's own caller attributes applied, the line would record DumpLog itself.
            DebugLog(text, "", path, name, line);
        }

        /// <summary>
        /// LoggingManager のヘッダの列 (Date Time / Source File / Method / LineNo) に続けて出力
        /// </summary>
        private static void WriteLog(string message, string title, string path, string name, int line)
        {
            // With title "Login" and message "ok" the text is "Login\tok"; an empty title drops
            // that column, so a line has five or six tab-separated fields.
            string text = string.IsNullOrEmpty(title) ? message : title + "\t" + message;
            Trace.WriteLine($"{DateTime.Now:yyyy/MM/dd HH:mm:ss.fff}\t{Path.GetFileName(path)}\t{name}\t{line}\t{text}");
        }

        /// <summary>
        /// 暗号化 (マシン単位の ProtectedData を Base64 で)
        /// </summary>
        public static string Encrypt(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return "";
            }
            // LocalMachine scope lets any account on this machine decrypt the result, but another
            // machine cannot. Null and empty input both come back from Decrypt as "", not null.
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(text), null, DataProtectionScope.LocalMachine));
        }

        /// <summary>
        /// 復号
        /// </summary>
        public static string Decrypt(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return "";
            }
            // Text that is not Base64 throws FormatException, and data protected on another
            // machine throws CryptographicException; neither is caught here.
            return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(text), null, DataProtectionScope.LocalMachine));
        }

        /// <summary>
        /// 処理時間計測
        /// unit はミリ秒あたりの表示単位 (1:ms 1000:us 10000:tick)
        /// </summary>
        /// <returns>処理時間 (ms)</returns>
        public static long SpeedMeasurement(string title, int unit, Action action, [CallerFilePath] string path = "", [CallerMemberName] string name = "", [CallerLineNumber] int line = 0)
        {
            var sw = Stopwatch.StartNew();
            action();
            sw.Stop();
            // Example: 25,000 ticks (2.5 ms) with unit 1000 gives 25000*1000/10000 = 2500 (1/1000
            // ms), while unit 1 truncates to 2. The line still appears only when LogoutLevel is 1
            // or more.
            TraceLog($"{sw.Elapsed.Ticks * unit / TimeSpan.TicksPerMillisecond} (1/{unit} ms)", title, path, name, line);
            return sw.ElapsedMilliseconds;
        }

        /// <summary>
        /// 処理時間計測 (Config.SpeedMeasurementLogout が level 以上の時のみ出力)
        /// </summary>
        public static void SpeedMeasurementLogout(string title, int level, Action action, [CallerFilePath] string path = "", [CallerMemberName] string name = "", [CallerLineNumber] int line = 0)
        {
            var sw = Stopwatch.StartNew();
            action();
            sw.Stop();
            // The action always runs and is timed; only the log line depends on the level. With
            // the default Config value 0, only calls passing level 0 or below are logged.
            if (Config.SpeedMeasurementLogout >= level)
            {
                TraceLog($"{sw.ElapsedMilliseconds} ms", title, path, name, line);
            }
        }

        /// <summary>
        /// ファイルの属性をログに出力
        /// </summary>
        public static void OutputFileAttributes(string filePath, [CallerFilePath] string path = "", [CallerMemberName] string name = "", [CallerLineNumber] int line = 0)
        {
            TraceLog(File.GetAttributes(filePath).ToString(), filePath, path, name, line);
        }

        /// <summary>
        /// ID を ulong に変換 (null は 0、数値はそのまま、文字列は解析)
        /// </summary>
        public static ulong ConvertULong(this object value)
        {
            // Negative numbers, out-of-range values and non-numeric strings throw instead of
            // yielding 0.
            return Convert.ToUInt64(value, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
