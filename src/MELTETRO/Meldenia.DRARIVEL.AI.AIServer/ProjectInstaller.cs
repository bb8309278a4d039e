/*
 * Registers the AI server as a Windows service during installation. The process runs under the
 * LocalSystem account, and the service, named AiServer, depends on the Winmgmt service.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace Brimerel.DRARIVEL.AI.AIServer
{
    /// <summary>
    /// The attribute lets installer tools such as InstallUtil find and run this class.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            InitializeComponent();
        }

        private void aiServiceInstaller_AfterInstall(object sender, InstallEventArgs e)
        {

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            this.aiServiceProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
            this.aiServiceInstaller = new System.ServiceProcess.ServiceInstaller();
            // 
            // aiServiceProcessInstaller
            // 
            this.aiServiceProcessInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.aiServiceProcessInstaller.Password = null;
            this.aiServiceProcessInstaller.Username = null;
            // 
            // aiServiceInstaller
            // 
            this.aiServiceInstaller.Description = "AI SiLA Server";
            this.aiServiceInstaller.DisplayName = "AI SiLA Server";
            this.aiServiceInstaller.ServiceName = "AiServer";
            this.aiServiceInstaller.ServicesDependedOn = new string[] {
        "Winmgmt"};
            this.aiServiceInstaller.AfterInstall += new System.Configuration.Install.InstallEventHandler(this.aiServiceInstaller_AfterInstall);
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.aiServiceProcessInstaller,
            this.aiServiceInstaller});

        }


        #endregion

        private ServiceProcessInstaller aiServiceProcessInstaller;
        private ServiceInstaller aiServiceInstaller;
    }
}
