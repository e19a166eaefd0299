/*
 * Changes per-device cache settings for the Set-FADevice cmdlet by calling WMI methods on
 * HG_DEVICE_INFO objects. ProcessRecord requires at least one of AdminState, CacheMode or
 * PerfState. It confirms through ShouldProcess and, unless Force is set, ShouldContinue, then
 * pairs each device with the Win32_DiskDrive entries sharing its SerialNumber. When a pair passes
 * the Disks/NaaIds filter, or no filter is given, each requested setting is sent through
 * SetDeviceEnabled, SetDeviceCacheMode and EnablePerformanceMetrics, in that order. A confirmed
 * run in which no pair matched ends in a terminating error.
 */
namespace flashaccel
{
    using System;
    using System.Management;
    using System.Management.Automation;
    using System.Text.RegularExpressions;
    using System.Linq;

    [Cmdlet(VerbsCommon.Set, "FADevice", SupportsShouldProcess = true)]
    public class SetHgDeviceCommand : flashaccel.CommandBase
    {
        private string[] disks;
        /// <summary>
        /// Drive ids such as "Disk0", compared case-insensitively with the id built from DeviceID;
        /// a match on either Disks or NaaIds selects the device.
        /// </summary>
        [Parameter(Mandatory = false, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true)]
        public string[] Disks
        {
            get { return disks; }
            set { disks = value; }
        }

        private string[] naaids;
        /// <summary>
        /// Compared case-insensitively with the text HexStreamToString produces from each device's
        /// NaaId bytes.
        /// </summary>
        [Parameter(Mandatory = false, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true)]
        public string[] NaaIds
        {
            get { return naaids; }
            set { naaids = value; }
        }

        private string adminstate;
        [Parameter(Mandatory = false, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true)]
        [ValidateSet("Enabled", "Disabled", IgnoreCase = true)]
        public string AdminState
        {
            get { return adminstate; }
            set { adminstate = value; }
        }

        private string cachemode;
        /// <summary>
        /// Not restricted at binding; the value is checked against HgUtility.CacheModes for each
        /// matched device.
        /// </summary>
        [Parameter(Mandatory = false, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true)]
        public string CacheMode
        {
            get { return cachemode; }
            set { cachemode = value; }
        }

        private string perfstate;
        [Parameter(Mandatory = false, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true)]
        [ValidateSet("Enabled", "Disabled", IgnoreCase = true)]
        public string PerfState
        {
            get { return perfstate; }
            set { perfstate = value; }
        }
        
        protected override void ProcessRecord()
        {
            try
            {
                HgUtility.HgPSCmdletLog.WriteLine("INFO: Processing Command Set-FADevice"
                                                            + " -Disks " + ((this.disks == null) ? "(null)" : String.Join(",", this.disks))
                                                            + " -NaaIds " + ((this.naaids == null) ? "(null)" : String.Join(",", this.naaids))
                                                            + " -AdminState " + (this.adminstate == null ? "(null)" : this.adminstate.ToString())
                                                            + " -CacheMode " + (this.cachemode == null ? "(null)" : this.cachemode.ToString())
                                                            + " -PerfState " + (this.perfstate == null ? "(null)" : this.perfstate.ToString())
                                                            );

                // Disks and NaaIds alone are not enough, since they only select devices and change
                // nothing.
                if (this.adminstate == null && this.cachemode == null && this.perfstate == null)
                {
                    this.ThrowTerminatingError(new ErrorRecord(new Exception("No input parameters detected.  Please specify at least one parameter.\n"), "No arguments specified.", ErrorCategory.InvalidArgument, null));
                }

                if(ShouldProcess("", ""))
	            {
		            // Without any selector, the message is replaced below to warn that every
		            // device will be changed.
		            String message = "This command modifies the device properties and may effect performance.";
                    String question = "Are you sure you want to perform the operation?";
                    if (this.naaids == null && this.disks == null)
                    {
                        message = "This command will modify the properties of all devices.";
                    }

                    if (this.Force || ShouldContinue(question, message))
                    {
                        ManagementObjectCollection hgDrivesWMI = HgGetWmiObjects("WMI", "HG_DEVICE_INFO");
                        ManagementObjectCollection diskDrivesWMI = HgGetWmiObjects("CIMV2", "Win32_DiskDrive");
                        // Set when any device is matched to a drive and passes the filter; it is
                        // checked only after all devices have been processed.
                        Boolean foundDisk = false;
                        foreach (ManagementObject device in hgDrivesWMI)
                        {
                            String driveId = null;
                            String naaId = flashaccel.HgUtility.HexStreamToString(flashaccel.HgUtility.GetPropertyValue<byte[]>(device, "NaaId"), 16);
                            
                            foreach (ManagementObject drive in diskDrivesWMI)
                            {
                                // Example: \\.\PHYSICALDRIVE12 yields "Disk12"; the id is computed
                                // for every drive before the serial comparison.
                                driveId = "Disk" + Regex.Match(drive["DeviceID"].ToString(), @"PHYSICALDRIVE(?<1>\d+)$",RegexOptions.IgnoreCase).Groups[1].ToString();
                                // With neither selector every drive passes, so each device that
                                // has a drive with its serial number is changed.
                                if ((this.disks == null && this.naaids == null ) || ((this.disks != null && this.disks.Contains(driveId, StringComparer.OrdinalIgnoreCase)) ||
                                     (this.naaids != null && this.naaids.Contains(naaId, StringComparer.OrdinalIgnoreCase))))
                                {
                                    // The serial match ties the selected drive to its HG device.
                                    // For a NaaId match the filter holds for all drives, and only
                                    // this test limits the change to the device's own drive.
                                    if (flashaccel.HgUtility.GetPropertyValue<string>(drive, "SerialNumber") == flashaccel.HgUtility.GetPropertyValue<string>(device, "SerialNumber"))
                                    {
                                        foundDisk = true;
                                        // Unlike Set-FACache, no current value is read, so each
                                        // requested setting is sent even if the device already has
                                        // it.
                                        if (this.adminstate != null)
                                        {
                                            if (flashaccel.HgUtility.AdminStates.Contains(adminstate, StringComparer.OrdinalIgnoreCase))
                                            {
                                                ManagementBaseObject inParams = device.GetMethodParameters("SetDeviceEnabled");
                                                // The lowercase name is the AdminStatesHT key that
                                                // yields the DeviceState value for WMI.
                                                inParams["DeviceState"] = flashaccel.HgUtility.AdminStatesHT[this.adminstate.ToLower()];
                                                this.HgExecuteWmiMethod(device, "SetDeviceEnabled", inParams);
                                            }
                                            else
                                            {
                                                // This error is non-terminating, so the remaining
                                                // settings and devices are still processed.
                                                WriteError(new ErrorRecord(new Exception(String.Format("DeviceCacheState parameter Value not valid, valid set " + string.Join(",",flashaccel.HgUtility.AdminStates))), "Invalid Parameter Value", ErrorCategory.NotSpecified, this));
                                            }
                                        }

                                        if (this.cachemode != null)
                                        {
                                            if (flashaccel.HgUtility.CacheModes.Contains(cachemode, StringComparer.OrdinalIgnoreCase))
                                            {
                                                ManagementBaseObject inParams = device.GetMethodParameters("SetDeviceCacheMode");
                                                inParams["CacheMode"] = flashaccel.HgUtility.CacheModeHT[this.cachemode.ToLower()];
                                                this.HgExecuteWmiMethod(device, "SetDeviceCacheMode", inParams);
                                            }
                                            else
                                            {
                                                WriteError(new ErrorRecord(new Exception(String.Format("CacheMode parameter value not valid, valid set " + string.Join(",",flashaccel.HgUtility.CacheModes))), "Invalid Parameter Value", ErrorCategory.NotSpecified, this));
                                            }

                                        }

                                        if (this.perfstate != null)
                                        {
                                            if (flashaccel.HgUtility.AdminStates.Contains(perfstate, StringComparer.OrdinalIgnoreCase))
                                            {
                                                ManagementBaseObject inParams = device.GetMethodParameters("EnablePerformanceMetrics");
                                                inParams["PerfState"] = flashaccel.HgUtility.AdminStatesHT[this.perfstate.ToLower()];
                                                this.HgExecuteWmiMethod(device, "EnablePerformanceMetrics", inParams);
                                            }
                                            else
                                            {
                                                WriteError(new ErrorRecord(new Exception(String.Format("EnablePerformanceMetrics parameter Value not valid, valid set "+string.Join(",",flashaccel.HgUtility.AdminStates))), "Invalid Parameter value", ErrorCategory.NotSpecified, this));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        
                        // Reached only after confirmation; when the user declines or -WhatIf is
                        // used, this check does not run.
                        if (foundDisk == false)
                        {
                            this.ThrowTerminatingError(new ErrorRecord(new Exception("Disk not found.  Please specify a valid Disk or NaaId.\n"), "Invalid arguments specified.", ErrorCategory.InvalidArgument, null));
                        }                       
                    }
                }
            }
            catch(ManagementException ex)
            {
                HgUtility.HgPSCmdletLog.WriteLine("ERROR: Set-FADevice Command failed reason = " + ex.Message);
                // WMI failures are logged and passed to the base-class handler; other exceptions
                // become terminating errors below.
                this.HgHandleWmiMangementException(ex);
            }
            catch (Exception ex)
            {
                HgUtility.HgPSCmdletLog.WriteLine("ERROR: Set-FADevice Command failed reason = " + ex.Message);
                this.ThrowTerminatingError(new ErrorRecord(ex, "Operation failed to complete.", ErrorCategory.NotSpecified, this));
            }

        }

    }
}
