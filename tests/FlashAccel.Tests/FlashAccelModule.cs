using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace flashaccel.Tests
{
    /// <summary>
    /// The FA module as PowerShell runs it, over a fresh copy of the stand-in's seed. Each call is a
    /// new PowerShell session, so what one call changes the next can only read back from the driver.
    /// </summary>
    public sealed class FlashAccelModule : IDisposable
    {
        private static readonly string Output = AppContext.BaseDirectory;
        private readonly string repository = Path.GetTempFileName();

        public FlashAccelModule()
        {
            File.Copy(Path.Combine(Output, "wmi-repository.xml"), repository, true);
            Environment.SetEnvironmentVariable("FA_WMI_REPOSITORY", repository);
        }

        public ErrorRecord[] Errors { get; private set; }

        public Collection<PSObject> Run(string script)
        {
            InitialSessionState iss = InitialSessionState.CreateDefault2();
            iss.ImportPSModule(new[] { Path.Combine(Output, "FlashAccel.dll") });
            using (PowerShell ps = PowerShell.Create(iss))
            {
                Collection<PSObject> result = ps.AddScript(script).Invoke();
                Errors = ps.Streams.Error.ToArray();
                return result;
            }
        }

        public PSObject One(string script)
        {
            return Assert.Single(Run(script));
        }

        /// <summary>
        /// The terminating error the command ends in; a non-terminating one is not caught here.
        /// </summary>
        public ErrorRecord Fails(string command)
        {
            return Assert.IsType<ErrorRecord>(One("try { " + command + " } catch { $_ }").BaseObject);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("FA_WMI_REPOSITORY", null);
            File.Delete(repository);
        }
    }

    public static class PSObjectExtensions
    {
        public static object Get(this PSObject o, string property)
        {
            return o.Properties[property].Value;
        }
    }
}
