/*
 * Clears the cache of devices for the Reset-FADevice cmdlet by invoking the ResetDeviceCache WMI
 * method on HG_DEVICE_INFO objects. With neither Disks nor NaaIds, every device is reset after a
 * cache-wide confirmation. Otherwise each device is paired with Win32_DiskDrive entries by
 * SerialNumber and reset when the pair's "DiskN" id or its NaaId text is listed. Confirmation goes
 * through ShouldProcess and, unless Force is set, ShouldContinue. WMI failures go to the
 * base-class handler, and other failures become terminating errors.
 */
namespace flashaccel
{
    using System;
    using System.Linq;
    using System.Management;
    using System.Management.Automation;
    using System.Text.RegularExpressions;

    [Cmdlet(VerbsCommon.Reset, "FADevice", SupportsShouldProcess = true)]
    public class ResetHgDeviceCommand : flashaccel.CommandBase
    {
        private string[] disks;
        /// <summary>
        /// Entries like "Disk2", compared case-insensitively with the id built from each drive's
        /// DeviceID.
        /// </summary>
        [Parameter(Mandatory = false, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true)]
        public string[] Disks
        {
            get { return disks; }
            set { disks = value; }
        }

        private string[] naaids;
        [Parameter(Mandatory = false, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true)]
        public string[] NaaIds
        {
            get { return naaids; }
            set { naaids = value; }
        }
        protected override void ProcessRecord()
        {
            try
            {
                HgUtility.HgPSCmdletLog.WriteLine("INFO: Processing Command Reset-FADevice"
                                                         + " -Disks " + ((this.disks == null) ? "(null)" : String.Join(",",this.disks))
                                                         + " -NaaIds " + ((this.naaids == null) ? "(null)" : String.Join(",", this.naaids))
                                                         );

                // Having no selector at all means every device, so this branch uses a stronger
                // warning that all cached data is invalidated.
                if (this.Disks == null && this.NaaIds == null)
                {
                    // ShouldProcess is evaluated first, so -WhatIf stops before any prompt; Force
                    // short-circuits the ShouldContinue prompt.
                    if (ShouldProcess("", "") && (this.Force || ShouldContinue("Are you sure you want to reset the cache?",
                                                                        "This command will reset the cache for all devices and invalidate all data.")))
                    {

                        ManagementObjectCollection mgmtObj = HgGetWmiObjects("WMI", "HG_DEVICE_INFO");
                        foreach (ManagementObject device in mgmtObj)
                        {
                            this.HgExecuteWmiMethod(device, "ResetDeviceCache", null);
                        }
                    }
                }
                else
                {
                    if (ShouldProcess("", ""))
                    {
                        if (this.Force || ShouldContinue("Are you sure you want to reset this device?",
                                                        "This command will invalidate all cached data for this device."))
                        {

                            ManagementObjectCollection hgDrivesWMI = HgGetWmiObjects("WMI", "HG_DEVICE_INFO");
                            ManagementObjectCollection diskDrivesWMI = HgGetWmiObjects("CIMV2", "Win32_DiskDrive");
                            foreach (ManagementObject device in hgDrivesWMI)
                            {
                                String driveId = null;
                                String naaId = flashaccel.HgUtility.HexStreamToString(flashaccel.HgUtility.GetPropertyValue<byte[]>(device, "NaaId"), 16);
                                
                                // Here the name filter is tested before the serial match, the
                                // reverse of Get-FADevice; the outcome is the same since both must
                                // hold.
                                foreach (ManagementObject drive in diskDrivesWMI)
                                {
                                    driveId = "Disk" + Regex.Match(drive["DeviceID"].ToString(), @"PHYSICALDRIVE(?<1>\d+)$", RegexOptions.IgnoreCase).Groups[1].ToString();
                                    // A NaaId match holds for every drive in this inner loop, so
                                    // the SerialNumber check below is what restricts the reset to
                                    // the device's own drive.
                                    if ((this.disks != null && this.disks.Contains(driveId, StringComparer.OrdinalIgnoreCase)) ||
                                        (this.naaids != null && this.naaids.Contains(naaId, StringComparer.OrdinalIgnoreCase)))
                                    {
                                        // Example: Disks "Disk1" matches the drive
                                        // \\.\PHYSICALDRIVE1, and only the HG device with that
                                        // drive's serial number is reset.
                                        if (flashaccel.HgUtility.GetPropertyValue<string>(drive, "SerialNumber") == flashaccel.HgUtility.GetPropertyValue<string>(device, "SerialNumber"))
                                        {
                                            // No error is raised when nothing matches; the command
                                            // then finishes without resetting anything.
                                            this.HgExecuteWmiMethod(device, "ResetDeviceCache", null);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (ManagementException ex)
            {
                HgUtility.HgPSCmdletLog.WriteLine("ERROR: Reset-FADevice Command failed reason = " + ex.Message);
                // WMI failures are logged and passed to the base-class handler; other exceptions
                // below become terminating errors.
                this.HgHandleWmiMangementException(ex);
            }
            catch (Exception ex)
            {
                HgUtility.HgPSCmdletLog.WriteLine("ERROR: Reset-FADevice Command failed reason = " + ex.Message);
                this.ThrowTerminatingError(new ErrorRecord(ex, "Operation failed to complete.", ErrorCategory.NotSpecified, this));
            }
        }
    }
}
