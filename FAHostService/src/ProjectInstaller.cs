/*
 * Describes how the service is registered on install: it runs under the LocalSystem account,
 * starts automatically, and is registered under the name FAHostService.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace flashaccel
{
    /// <summary>
    /// RunInstaller(true) lets installation tools such as InstallUtil find and run this installer.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
      /// <summary>
      /// Username and Password are left null because the LocalSystem account needs no credentials.
      /// </summary>
      private System.ServiceProcess.ServiceProcessInstaller HgServiceProcessInstaller;
      private System.ServiceProcess.ServiceInstaller HgServiceInstaller;

      public ProjectInstaller()
      {
         InitializeComponent();
      }
       /// <summary>
      /// Clean up any resources being used.
      /// </summary>
      /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
      protected override void Dispose(bool disposing)
      {
         if( disposing && (components != null) )
         {
            components.Dispose();
         }
         base.Dispose( disposing );
      }
       #region Component Designer generated code

      /// <summary>
      /// Required method for Designer support - do not modify
      /// the contents of this method with the code editor.
      /// </summary>
      private void InitializeComponent()
      {
            this.HgServiceProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
            this.HgServiceInstaller = new System.ServiceProcess.ServiceInstaller();
            // 
            // HgServiceProcessInstaller
            // 
            this.HgServiceProcessInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.HgServiceProcessInstaller.Password = null;
            this.HgServiceProcessInstaller.Username = null;
            // 
            // HgServiceInstaller
            // 
            this.HgServiceInstaller.Description = "Flash Accel Management Service";
            this.HgServiceInstaller.DisplayName = "Flash Accel Management Service";
            this.HgServiceInstaller.ServiceName = "FAHostService";
            this.HgServiceInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.HgServiceProcessInstaller,
            this.HgServiceInstaller});

        }
        #endregion
        private IContainer components = null;
    }
}
