/*
 * Clears cache performance metrics over WMI, either for the whole cache or for chosen devices.
 * With neither Disks nor NaaIds bound, it calls ClearGlobalPerformanceMetrics on each
 * HG_GLOBAL_INFO instance. Otherwise it pairs each HG_DEVICE_INFO cache device with the
 * Win32_DiskDrive entries and calls ClearPerformanceMetrics on the device when a drive is selected
 * and both report the same serial number. Queries, method calls and WMI error handling come from
 * CommandBase.
 */
using System;
using System.Management.Automation;
using System.Management;
using System.Linq;
using System.Text.RegularExpressions;


namespace flashaccel
{
    [Cmdlet("Clear", "FAMetrics", SupportsShouldProcess = true)]
        public class ClearHgMetricsCommand : CommandBase
    {
        string[] disks = null;
        string[] naaids = null;

        /// <summary>
        /// Names in the form "Disk3", compared without regard to case against names built from each
        /// drive's DeviceID.
        /// </summary>
        [Parameter(Mandatory = false,
                    ValueFromPipeline = true,
                    ValueFromPipelineByPropertyName = true)]
        public string[] Disks
        {
            set { disks = value; }
            get { return disks; }
        }

        /// <summary>
        /// Compared, ignoring case, with the string HexStreamToString builds from each cache
        /// device's NaaId property.
        /// </summary>
        [Parameter(Mandatory = false,
                    ValueFromPipeline = true,
                    ValueFromPipelineByPropertyName = true)]
        public string[] NaaIds
        {
            set { naaids = value; }
            get { return naaids; }
        }

        protected override void ProcessRecord()
        {
            try
            {
                HgUtility.HgPSCmdletLog.WriteLine("INFO: Processing Command Clear-FAMetrics -Disks " + (disks == null ? "(null)" : String.Join<string>(",", disks)) + 
                                                    " -NaaIds " + (naaids == null ? "(null)" : String.Join<string>(",", naaids)));
                // The command acts on all devices only when neither list is bound; binding either
                // list, even alone, narrows it to the selected devices.
                if (disks == null && naaids == null)
                {
                    // ShouldProcess runs first, so -WhatIf stops here; with -Force, short-circuit
                    // evaluation skips the ShouldContinue prompt.
                    if (ShouldProcess("The command will clear the cache metrics for all devices",
                                             "Are you sure you want to perform the operation?",
                                             "Please Confirm") &&
                                         (Force ||
                                         ShouldContinue("Are you sure you want to perform the operation?",
                                                         "The command will clear the Hg cache metrics" + " all devices")))
                    {  
                        foreach (ManagementObject cache in HgGetWmiObjects("WMI", "HG_GLOBAL_INFO"))
                        {
                            HgExecuteWmiMethod(cache, "ClearGlobalPerformanceMetrics", null);
                        }
                    }
                }
                else
                {
                    if (ShouldProcess("The command will clear the Hg cache metrics for the specified devices",
                                 "Are you sure you want to perform the operation?",
                                 "Please Confirm"))
                    {
                        if (Force ||
                                         ShouldContinue("Are you sure you want to perform the operation?",
                                                         "The command will clear the Hg cache metrics for the devices"))
                        {

                            // Both collections are queried once; DiskDrives is enumerated again
                            // for every cache device in the loop below.
                            ManagementObjectCollection HgDevices = HgGetWmiObjects("WMI", "HG_DEVICE_INFO");
                            ManagementObjectCollection DiskDrives = HgGetWmiObjects("CIMV2", "Win32_DiskDrive");

                            //iterate the Cache devices

                            foreach (ManagementObject hgDevice in HgDevices)
                            {
                                string physicalDisk = null;

                                string naaId = HgUtility.HexStreamToString(HgUtility.GetPropertyValue<byte[]>(hgDevice, "NaaId"), 16);
                               //find the disk with the same Serial number

                                foreach (ManagementObject diskDrive in DiskDrives)
                                {
                                    // A DeviceID of \\.\PHYSICALDRIVE3 gives "Disk3"; an ID
                                    // without trailing digits yields just "Disk".
                                    physicalDisk = @"Disk" + System.Text.RegularExpressions.Regex.Match(diskDrive["DeviceID"].ToString(), @"PHYSICALDRIVE(?<1>\d+)$", RegexOptions.IgnoreCase).Groups[1].ToString();

                                    // The NaaIds test depends only on the current cache device and
                                    // not on the drive, so a device chosen by NAA id is checked
                                    // against every drive.
                                    if ((disks != null && disks.Contains(physicalDisk, StringComparer.OrdinalIgnoreCase)) ||
                                       (naaids != null && naaids.Contains(naaId, StringComparer.OrdinalIgnoreCase)))
                                    {

                                        // The serial number ties a Windows disk drive to a cache
                                        // device; the method runs once for each selected drive
                                        // whose serial equals the device's.
                                        if (HgUtility.GetPropertyValue<string>(diskDrive, "SerialNumber") == HgUtility.GetPropertyValue<string>(hgDevice, "SerialNumber"))
                                        {
                                            HgExecuteWmiMethod(hgDevice, "ClearPerformanceMetrics", null);
                                        }
                                    }
                                }
                            }
 
                        }
                    }
                }

            }
            catch (ManagementException e)
            {
                // Logged before the handler, which always ends the pipeline with a terminating
                // error chosen from the WMI status.
                HgUtility.HgPSCmdletLog.WriteLine("ERROR: Clear-FAMetrics Command failed reason = " + e.Message); 
              HgHandleWmiMangementException(e);
            }
            catch (Exception e)
            {
                // Any other exception is logged and reported as a NotSpecified terminating error.
                HgUtility.HgPSCmdletLog.WriteLine("ERROR: Clear-FAMetrics Command failed reason = " + e.Message);
             ThrowTerminatingError(new ErrorRecord(e, "Operation failed to complete.", ErrorCategory.NotSpecified, this));
            }
        }
    }
}
