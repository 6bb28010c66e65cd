/*
 * Provides the entry point of a Windows service. When the first argument is a recognised command,
 * it installs, uninstalls, starts, stops or restarts the service from the console and then exits;
 * otherwise it hands control to the service dispatcher. The service name, display name and
 * description defined here are also used by ProjectInstaller.
 */
using CalmeLix;
using System;
using System.Configuration.Install;
using System.ServiceProcess;

namespace TalreTix
{
    static class Program
    {
        /// <summary>
        /// This internal service name is used both when installing and for every ServiceController
        /// lookup, so an installed service is found only under this exact name.
        /// </summary>
        public const string ServiceName = "NSBSVC";
        public const string DisplayName = "BrabeNex Backup";
        public const string Description = "BrabeNex Backup Service";

        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        static void Main(string[] arg)
        {
            // An argument that TryInstall does not recognise falls through to running as a
            // service, exactly as if no argument were given.
            if (arg.Length > 0 && TryInstall(arg[0])) return;

            // サービス開始時処理
            var ServicesToRun = new ServiceBase[]
            {
                new TalreTix() { CanShutdown = true, CanHandlePowerEvent = true }
            };
            // Blocks until the service stops. CanShutdown and CanHandlePowerEvent let the service
            // receive shutdown and power notifications.
            ServiceBase.Run(ServicesToRun);
        }

        public static bool TryInstall(string arg)
        {
            // The argument is lowered once, so "/I" and "/i" behave the same.
            string lcase = arg.ToLower();
            if (lcase == "/i") {
                if (IsServiceExists()) {
                    Console.WriteLine("既にインストールされています。");
                }
                else {
                    // Runs the installers of the entry assembly, which picks up ProjectInstaller
                    // through its RunInstaller attribute.
                    ManagedInstallerClass.InstallHelper(new string[] { System.Reflection.Assembly.GetEntryAssembly().Location });
                }
                // Returns true even when the service is already installed, so Main exits instead
                // of trying to run as a service.
                return true;
            }
            if (lcase == "/u" || lcase == "/uc") {
                if (IsServiceExists() == false) {
                    Console.WriteLine("サービスがインストールされていません。");
                }
                else {
                    // With /uc, the data folder is removed before the uninstall runs. A delete
                    // error is only printed, and the uninstall still goes ahead.
                    if (lcase == "/uc") {
                        // アンインストール時にベース情報も削除
                        string deleteFolderPath = ProgramDataPath;
                        Console.WriteLine("データフォルダを削除 [" + deleteFolderPath + "]");
                        try {
                            if (System.IO.Directory.Exists(deleteFolderPath)) {
                                System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(deleteFolderPath);
                                di.Delete(true);
                            }
                        }
                        catch (Exception e) {
                            Console.WriteLine($"  フォルダ削除エラー ({e.Message})");
                        }
                    }
                    ManagedInstallerClass.InstallHelper(new string[] { "/u", System.Reflection.Assembly.GetEntryAssembly().Location });
                }
                return true;
            }
            if (lcase == "/restart") {
                using (ServiceController ctl = new ServiceController(ServiceName)) {
                    try {
                        // Stop is requested only when the service is running. Otherwise the wait
                        // below returns as soon as the status is Stopped.
                        if (ctl.Status == ServiceControllerStatus.Running)
                            ctl.Stop();
                        Config.LoadSettings();
                        // Settings are loaded first so that the timeout, in seconds, comes from
                        // the configuration. If the service does not reach Stopped in time,
                        // WaitForStatus throws, the catch prints the message and Start is never
                        // attempted.
                        ctl.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 0, Config.ServiceRestartTimeout));
                        ctl.Start();
                    }
                    catch (Exception e) {
                        Console.WriteLine($"サービスの再起動ができません。\n" + e.Message);
                    }
                }
                return true;
            }
            if (lcase == "/start") {
                using (ServiceController ctl = new ServiceController(ServiceName)) {
                    try {
                        ctl.Start();
                    }
                    catch (Exception e) {
                        Console.WriteLine($"サービスの起動ができません。\n" + e.Message);
                    }
                }
                return true;
            }
            if (lcase == "/stop") {
                using (ServiceController ctl = new ServiceController(ServiceName)) {
                    try {
                        ctl.Stop();
                    }
                    catch (Exception e) {
                        Console.WriteLine($"サービスの停止ができません。\n" + e.Message);
                    }
                }
                return true;
            }
            // Returning false tells Main to run as a service.
            return false;
        }

        /// <summary>
        /// サービスがインストールされているか
        /// </summary>
        /// <returns></returns>
        public static bool IsServiceExists()
        {
            // The match against ServiceName is exact and case-sensitive.
            foreach (ServiceController sv in ServiceController.GetServices()) {
                if (sv.ServiceName == ServiceName) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// LocalApplicationDataフォルダのMiveLorのパスを取得
        /// </summary>
        public static string ProgramDataPath { get { return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MiveLor"); } }
    }
}
