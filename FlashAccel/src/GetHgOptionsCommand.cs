/*
 * Reads the first HG_GLOBAL_OPTIONS instance over WMI and writes it to the pipeline as an
 * HgGlobalOptions object. WMI errors end the command through the base class handler, and other
 * errors end it as NotSpecified terminating errors.
 */
using System;
using System.Management.Automation;
using System.Management;

namespace flashaccel
{
    [Cmdlet("Get", "FAOptions")]
        public class GetHgOptionsCommand : CommandBase
    {
        protected override void ProcessRecord()
        {
            try
            {
                HgUtility.HgPSCmdletLog.WriteLine("INFO: Processing Command Get-FAOptions");
  
                foreach (ManagementObject global_opt in HgGetWmiObjects("WMI",
                                                                         "HG_GLOBAL_OPTIONS"))
                {


                    HgGlobalOptions cacheOptions = new HgGlobalOptions(global_opt);
                    WriteObject(cacheOptions, true);

                    // Stops after the first instance, so at most one options object is written.
                    break;
                }

            }
            catch (ManagementException e)
            {
                HgUtility.HgPSCmdletLog.WriteLine("ERROR: Get-FAOptions Command failed reason = " + e.Message);
                HgHandleWmiMangementException(e);
            }
            catch (Exception e)
            {
                HgUtility.HgPSCmdletLog.WriteLine("ERROR: Get-FAOptions Command failed reason = " + e.Message);
                ThrowTerminatingError(new ErrorRecord(e, "Operation failed to complete.", ErrorCategory.NotSpecified, this));
            }
        }
    }
}
