/*
 * Describes the service to the installer utility. One process installer runs it under the
 * LocalSystem account, and one service installer registers it to start automatically, using the
 * names from Program.
 */
using System.Configuration.Install;
using System.ServiceProcess;

namespace TalreTix
{
    /// <summary>
    /// This attribute lets ManagedInstallerClass.InstallHelper, called from Program.TryInstall,
    /// find and run this installer.
    /// </summary>
    [System.ComponentModel.RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            //ServiceProcessInstallerを作成
            ServiceProcessInstaller processInstaller = new ServiceProcessInstaller();

            //サービスアカウントをローカルシステムに設定
            processInstaller.Account = ServiceAccount.LocalSystem;

            //インストールするサービスとしてServiceInstaller作成
            ServiceInstaller serviceInstaller = new ServiceInstaller();

            serviceInstaller.ServiceName = Program.ServiceName;
            serviceInstaller.DisplayName = Program.DisplayName;
            serviceInstaller.Description = Program.Description;

            //起動の種類を自動に設定
            serviceInstaller.StartType = ServiceStartMode.Automatic;

            //ServiceInstallerにServiceProcessInstaller設定

            Installers.Add(processInstaller);
            // The service installer takes its account settings from the process installer in the
            // same collection, so both must be added.
            Installers.Add(serviceInstaller);

        }


    }
}
