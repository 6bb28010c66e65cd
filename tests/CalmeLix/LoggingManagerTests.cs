/*
 * Checks log rotation. After a clean start with three fake history files, a limit of 200 bytes and
 * two kept files, a 300-character line forces Switching to rotate. The result must be the newest
 * two history files and a fresh log with its header line.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using CalmeLix;
using Xunit;

namespace MiveLor.Tests.CalmeLix
{
    public class LoggingManagerTests
    {
        [Fact]
        public void LogRotatesPastTheSizeLimitAndKeepsTheHistoryLimit()
        {
            var manager = new LoggingManager();
            manager.Init();
            string log = manager.LogFilePath;
            Assert.NotNull(log);
            string name = Path.GetFileNameWithoutExtension(log);
            // The first manager is only used to learn the log path; it is disposed so the files
            // can be cleared and rewritten.
            manager.Dispose();
            foreach (var old in Directory.GetFiles(Path.GetDirectoryName(log), name + "_*.log"))
            {
                File.Delete(old);
            }
            // Emptying the log makes the 300-character line alone go past the limit.
            File.WriteAllText(log, "");
            for (int i = 1; i <= 3; i++)
            {
                // These names sort before any rotation done now, so they count as the oldest
                // history.
                File.WriteAllText(Path.Combine(Path.GetDirectoryName(log), $"{name}_00010{i}_000000.log"), "old");
            }

            // The config values are static and shared, so they are saved here and restored in
            // finally.
            long limit = Config.LogFileLimitSize;
            int history = Config.LogFileHistoryNums;
            Config.LogFileLimitSize = 200;
            Config.LogFileHistoryNums = 2;
            try
            {
                manager = new LoggingManager();
                manager.Init();
                Functions.TraceLog(new string('x', 300));
                int listeners = System.Diagnostics.Trace.Listeners.Count;
                manager.Switching();
                // Rotation replaces the trace listener instead of adding a second one.
                Assert.Equal(listeners, System.Diagnostics.Trace.Listeners.Count);
                Functions.TraceLog("after rotation");
                manager.Dispose();

                var kept = manager.GetLogHistoryFileList();
                Assert.Equal(2, kept.Count);
                // Three fake files plus one rotated file make four; keeping two drops 000101 and
                // 000102.
                Assert.DoesNotContain(kept, x => x.EndsWith("_000102_000000.log") || x.EndsWith("_000101_000000.log"));
                // The last kept file is the one just rotated, holding the long line.
                Assert.Contains(new string('x', 300), File.ReadAllText(kept.Last()));
                Assert.Contains("after rotation", File.ReadAllText(log));
                Assert.StartsWith("Date Time\tSource File\tMethod\tLineNo", File.ReadAllText(log));
            }
            finally
            {
                Config.LogFileLimitSize = limit;
                Config.LogFileHistoryNums = history;
                manager.GetLogHistoryFileList().ForEach(File.Delete);
            }
        }
    }
}
