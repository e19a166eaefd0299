/*
 * Runs as a Windows service that hosts the HgService WCF service. On start it sets up logging,
 * rewrites the base addresses in the executable's own configuration file, and only then opens a
 * ServiceHost held in a static field. On stop it closes that host and clears the field, so the
 * next start builds a fresh one. Rewriting replaces localhost with the machine's DNS host name and
 * applies a port:N command-line argument when one is present.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.ServiceProcess;
using System.ServiceModel;

namespace flashaccel
{
   public class HgHostService : System.ServiceProcess.ServiceBase
   {
       /// <summary>
       /// Shared across instances; null means no host is open, which both OnStart and OnStop test
       /// before acting.
       /// </summary>
       internal static ServiceHost HgServHost = null;

      public HgHostService()
      {
         InitializeComponent();
      }

      protected override void OnStart(string[] args)
      {
          // Reads the process command line rather than the args given to OnStart, so element 0 is
          // the executable path and port:N is taken from the arguments the process itself was
          // started with.
          string[] svcArgs = Environment.GetCommandLineArgs();
          // Called before the first WriteLog call in the service.
          LogUtility.GetUniqueInstance("FAService.txt");
          LogUtility.WriteLog("INFO: Starting Windows Service for Flash Accel");
          // Runs before the host is created, so the rewritten addresses are already saved when the
          // host is built.
          UpdateConfig(svcArgs);
          // Guards against a second start opening another host while one is still open.
          if (HgServHost == null)
          {
              HgServHost = new ServiceHost(typeof(HgService));
              HgServHost.Open();
          }
      }

       protected override void OnStop()
      {
          if (HgServHost != null)
          {
              LogUtility.WriteLog("INFO: Stopping Windows Service for Flash Accel");
              HgServHost.Close();
              HgServHost = null;
          }
      }

      private void UpdateConfig(String[] svcArgs)
      {

          try
          {
              // Opens the configuration file of this service's own executable, the same file that
              // is saved after the rewrite.
              System.Configuration.Configuration config = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Reflection.Assembly.GetExecutingAssembly().Location);
              System.ServiceModel.Configuration.ServicesSection services;
              services = (config.GetSection("system.serviceModel/services") as System.ServiceModel.Configuration.ServicesSection);
              foreach (System.ServiceModel.Configuration.ServiceElement service in services.Services)
              {
                  foreach (System.ServiceModel.Configuration.BaseAddressElement b in service.Host.BaseAddresses)
                  {
                      System.Text.RegularExpressions.Match m;
                      // Only base addresses containing localhost, in any letter case, are
                      // rewritten, and the port override below also applies only to them.
                      m = System.Text.RegularExpressions.Regex.Match(b.BaseAddress, "localhost", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                      if (m.Success)
                      {
                          b.BaseAddress = System.Text.RegularExpressions.Regex.Replace(b.BaseAddress, "localhost", System.Net.Dns.GetHostName(), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                          LogUtility.WriteLog("INFO: Service Start Args " + String.Join(", ", svcArgs));
                          foreach (String s in svcArgs)
                          {
                              System.Text.RegularExpressions.Match ms;
                              ms = System.Text.RegularExpressions.Regex.Match(s, "^port:(?<1>\\d+)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                              if (ms.Success)
                              {
                                  b.BaseAddress = System.Text.RegularExpressions.Regex.Replace(b.BaseAddress, ":\\d+/", ":" + ms.Groups[1].ToString() + "/", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                                  LogUtility.WriteLog("INFO: Updated BaseAddress to " + b.BaseAddress);
                              }
                          }
                      }
                  }
              }
              // Full, not Modified: Mono drops a section that was read but not changed when it
              // saves only what was modified, so a later start would find no endpoint.
              config.Save(System.Configuration.ConfigurationSaveMode.Full);
          }
          catch (Exception ex)
          {
              // Any failure lands here, including a missing services section or a failed save, and
              // OnStart still goes on to open the host.
              LogUtility.WriteLog("ERROR: Failed to configure Hg Service Config, Service might not start. Exception reason = " + ex.Message);
          }
       }
      /// <summary> 
      /// Clean up any resources being used.
      /// </summary>
      /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
      protected override void Dispose(bool disposing)
      {
         // components is only created in InitializeComponent, so the null check covers a service
         // whose initialisation never ran.
         if (disposing && (components != null))
         {
            components.Dispose();
         }
             base.Dispose(disposing);
      }

      #region Component Designer generated code

      /// <summary>
      /// Required method for Designer support - do not modify
      /// the contents of this method with the code editor.
      /// </summary>
      private void InitializeComponent()
      {
         components = new System.ComponentModel.Container();
         this.ServiceName = "Flash Accel Management Service";
      }
       #endregion
       private System.ComponentModel.IContainer components;

   }
}
