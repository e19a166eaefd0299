using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Reflection;

namespace flashaccel
{
    /// <summary>
    /// Runs the FA cmdlets for HgService, each call in a new runspace with the FlashAccel module (the
    /// FlashAccel.dll beside this assembly) imported.
    /// </summary>
    public static class HgPowerShell
    {
        private static readonly string ModulePath = Path.Combine(
            Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "FlashAccel.dll");

        /// <summary>
        /// Runs the command line as PowerShell script text: the command, then " -Key" for a null
        /// value (a switch) or " -Key Value", the value written as it is, so "a,b" binds as a list.
        /// In script text a terminating error of the command would only end the statement, so the
        /// catch throws it on as the RuntimeException that carries its ErrorRecord.
        /// </summary>
        public static Collection<PSObject> HgExecutePsCommand(string command, params KeyValuePair<string, Object>[] parameters)
        {
            string commandLine = command + string.Concat(parameters.Select(p => " -" + p.Key + (p.Value == null ? "" : " " + p.Value)));
            using (PowerShell ps = HgCreatePowerShell())
            {
                ps.AddScript("try { " + commandLine + " } catch { throw }");
                return HgInvoke(ps, commandLine);
            }
        }

        public static Collection<PSObject> HgExecutePsScript(string script)
        {
            using (PowerShell ps = HgCreatePowerShell())
            {
                ps.AddScript(script);
                return HgInvoke(ps, script);
            }
        }

        private static PowerShell HgCreatePowerShell()
        {
            InitialSessionState iss = InitialSessionState.CreateDefault2();
            iss.ImportPSModule(new string[] { ModulePath });
            return PowerShell.Create(iss);
        }

        private static Collection<PSObject> HgInvoke(PowerShell ps, string commandLine)
        {
            LogUtility.WriteLog("INFO: Executing " + commandLine);
            try
            {
                Collection<PSObject> result = ps.Invoke();
                foreach (ErrorRecord error in ps.Streams.Error)
                {
                    LogUtility.WriteLog("ERROR: " + commandLine + " reported " + error.ToString());
                }
                return result;
            }
            catch (RuntimeException e)
            {
                LogUtility.WriteLog("ERROR: " + commandLine + " failed reason = " + e.Message);
                throw;
            }
        }
    }
}
