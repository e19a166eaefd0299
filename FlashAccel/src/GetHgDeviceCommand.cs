/*
 * Emits device records for the Get-FADevice cmdlet by joining each HG_DEVICE_INFO object from the
 * WMI namespace with the Win32_DiskDrive entry whose SerialNumber matches, which yields the
 * "DiskN" id shown to users. ProcessRecord filters the joined pairs by Disks, NaaIds and
 * OperationalState. It then picks one output shape: state-filtered HgDeviceInfo,
 * HgDeviceDetailedInfo, per-device HgDevicePerfMetrics, or plain HgDeviceInfo. With Metrics and
 * Summarize together, per-device metrics are folded into one object seeded from HG_GLOBAL_INFO and
 * written once after the loop. Management exceptions go to the base-class handler, and any other
 * exception becomes a terminating error.
 */
namespace flashaccel
{
    using System;
    using System.Linq;
    using System.Management.Automation;
    using System.Management;
    using System.Text.RegularExpressions;

    [Cmdlet(VerbsCommon.Get, "FADevice")]
    public class GetHgDeviceCommand : flashaccel.CommandBase
    {
        private string []disks;
        /// <summary>
        /// Drive ids of the form "Disk3", compared without regard to case against the id derived
        /// from Win32_DiskDrive.DeviceID.
        /// </summary>
        [Parameter(Mandatory = false, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true)]
        public string[] Disks
        {
            get { return disks; }
            set { disks = value; }
        }
        
        private string[] naaids;
        /// <summary>
        /// Compared without regard to case against the text HexStreamToString makes from each
        /// device's NaaId bytes.
        /// </summary>
        [Parameter(Mandatory = false, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true)]
        public string[] NaaIds
        {
            get { return naaids; }
            set { naaids = value; }
        }
        
        private bool metrics;
        /// <summary>
        /// Selects per-device HgDevicePerfMetrics output, unless OperationalState or Detailed is
        /// also set; those take priority in ProcessRecord.
        /// </summary>
        [Parameter(Mandatory = false, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true)]
        public SwitchParameter Metrics
        {
            get { return metrics; }
            set { metrics = value; }
        }
        
        private bool detailed;
        [Parameter(Mandatory = false, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true)]
        public SwitchParameter Detailed
        {
            get { return detailed; }
            set { detailed = value; }
        }

        private bool summarize;
        /// <summary>
        /// Has an effect only together with Metrics and without OperationalState; then one
        /// aggregated metrics object is written instead of one per device.
        /// </summary>
        [Parameter(Mandatory = false, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true)]
        public SwitchParameter Summarize
        {
            get { return summarize; }
            set { summarize = value; }
        }

        private string operationalstate;
        /// <summary>
        /// A state name; if it is one of HgUtility.OperationalStates, every joined device becomes a
        /// candidate, and only those whose current state has this name are written.
        /// </summary>
        [Parameter(Mandatory = false, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true)]
        public string OperationalState
        {
            get { return operationalstate; }
            set { operationalstate = value; }
        }
       
        protected override void ProcessRecord()
        {
            try
            {
                // The log line records every parameter, with "(null)" for unset ones, before any
                // WMI query runs.
                HgUtility.HgPSCmdletLog.WriteLine("INFO: Processing Command Get-FADevice"
                                                            + " -Disks " + ((this.disks == null) ? "(null)" : String.Join(",", this.disks))
                                                            + " -NaaIds " + ((this.naaids == null) ? "(null)" : String.Join(",", this.naaids))
                                                            + " -Metrics " + (this.metrics.ToString())
                                                            + " -Detailed " + (this.detailed.ToString())
                                                            + " -Summarize " + (this.summarize.ToString())
                                                            + " -OperationalState " + (this.operationalstate == null ? "(null)" : this.operationalstate.ToString())
                                                            );

                ManagementObjectCollection hgDrivesWMI = HgGetWmiObjects("WMI", "HG_DEVICE_INFO");
                ManagementObjectCollection diskDrivesWMI = HgGetWmiObjects("CIMV2", "Win32_DiskDrive");
                // Built only when both Metrics and Summarize are set; if HG_GLOBAL_INFO returns
                // several objects, the last one is kept as the accumulator.
                HgDevicePerfMetrics sup = null;
                if (this.metrics && this.summarize)
                {
                    ManagementObjectCollection mgmtObj = HgGetWmiObjects("wmi", "HG_GLOBAL_INFO");
                    foreach (ManagementObject cache in mgmtObj)
                    {
                        sup = new HgDevicePerfMetrics(cache);
                    }
                }
                // foundDisk becomes true when any joined device passes the filter, and foundState
                // only when a device's current state equals OperationalState; both drive the
                // errors after the loop.
                Boolean foundDisk = false;
                Boolean foundState = false;               
                foreach (ManagementObject device in hgDrivesWMI)
                {
                    String driveId = null;
                    String naaId = flashaccel.HgUtility.HexStreamToString(flashaccel.HgUtility.GetPropertyValue<byte[]>(device, "NaaId"), 16);
                    
                    // Each HG device is paired with every disk drive whose SerialNumber equals its
                    // own, so a device with no matching drive is never output.
                    foreach (ManagementObject drive in diskDrivesWMI)
                    {
                        if (flashaccel.HgUtility.GetPropertyValue<string>(drive, "SerialNumber") == flashaccel.HgUtility.GetPropertyValue<string>(device, "SerialNumber"))
                        {
                            // Example: a DeviceID of \\.\PHYSICALDRIVE3 captures 3, giving
                            // "Disk3".
                            driveId = "Disk" + Regex.Match(drive["DeviceID"].ToString(), @"PHYSICALDRIVE(?<1>\d+)$", RegexOptions.IgnoreCase).Groups[1].ToString();
                            
                            // && binds tighter than ||, so this reads: no filters at all, or the
                            // drive id is listed, or the NaaId is listed, or OperationalState
                            // names a known state. A recognized state name therefore admits every
                            // device regardless of Disks or NaaIds.
                            if ((this.disks == null && this.naaids == null) && (this.operationalstate == null) || (this.disks != null && this.disks.Contains(driveId, StringComparer.OrdinalIgnoreCase)) ||
                                (this.naaids != null && this.naaids.Contains(naaId, StringComparer.OrdinalIgnoreCase)) || (this.operationalstate != null && HgUtility.OperationalStates.Contains(operationalstate, StringComparer.OrdinalIgnoreCase)))
                            {
                                foundDisk = true;
                                if (this.operationalstate != null)
                                {
                                    // The device's States embedded object holds a numeric
                                    // OperationalState code that indexes the OperationalStates
                                    // name list; for example, code 2 maps to OperationalStates[2].
                                    // A missing code leaves currentState null, which never equals
                                    // the non-null filter.
                                    ManagementBaseObject states = flashaccel.HgUtility.GetPropertyValue<ManagementBaseObject>(device, "States");
                                    byte? stateCode = flashaccel.HgUtility.GetPropertyValue<byte?>(states, "OperationalState");
                                    string currentState = stateCode != null ? flashaccel.HgUtility.OperationalStates[stateCode.Value] : null;

                                    if (StringComparer.OrdinalIgnoreCase.Equals(operationalstate, currentState))
                                    {
                                        foundState = true;
                                        HgDeviceInfo d = new HgDeviceInfo(device, driveId);
                                        WriteObject(d, true);
                                    }
                                }
                                else if (this.detailed)
                                {
                                    // Detailed output is used only when OperationalState is unset.
                                    HgDeviceDetailedInfo d = new HgDeviceDetailedInfo(device, driveId);
                                    WriteObject(d, true);
                                }
                                else if (metrics)
                                {
                                    HgDevicePerfMetrics d = new HgDevicePerfMetrics(device, driveId);
                                    // With Summarize, the per-device object is only added into sup
                                    // through accumulate and is not written here.
                                    if (this.summarize)
                                    {
                                        sup.accumulate(d);
                                    }
                                    else
                                    {
                                        WriteObject(d, true);
                                    }

                                }
                                else
                                {
                                    HgDeviceInfo d = new HgDeviceInfo(device, driveId);
                                    WriteObject(d,true);
                                }
                            }
                        }
                    }
                }

                // Raised when no device passed the filter, for example when OperationalState is
                // the only filter and is not a recognized name.
                if (foundDisk == false)
                {
                    this.ThrowTerminatingError(new ErrorRecord(new Exception("Disk not found.  Please specify a valid Disk, NaaID, or Operational State.\n"), "Invalid arguments specified.",ErrorCategory.InvalidArgument, null));
                }

                // Reached when OperationalState was a known name but no device currently has that
                // state, so nothing was written.
                if ((foundState == false) && (this.operationalstate != null))
                {
                    this.ThrowTerminatingError(new ErrorRecord(new Exception(String.Format("There are no devices currently in this operational state")), "Invalid Parameter Value", ErrorCategory.ObjectNotFound, this));
                }

                // The summary is written only after every device has been accumulated. The
                // OperationalState test mirrors the branch order above, where that parameter keeps
                // devices out of the metrics branch.
                if ((this.metrics == true) && (this.operationalstate==null) &&(this.summarize == true))
                {
                    WriteObject(sup, true);
                }
                
            }
            catch (ManagementException ex)
            {
                HgUtility.HgPSCmdletLog.WriteLine("ERROR: Get-FADevice Command failed reason = " + ex.Message);
                // WMI failures take the base-class handling path after being logged.
                this.HgHandleWmiMangementException(ex);
            }
            catch (Exception ex)
            {
                HgUtility.HgPSCmdletLog.WriteLine("ERROR: Get-FADevice Command failed reason = " + ex.Message);
                // Any other exception is logged and reported as a terminating error with category
                // NotSpecified.
                this.ThrowTerminatingError(new ErrorRecord(ex, "Operation failed to complete.", ErrorCategory.NotSpecified, this));
            }
        }

    }
}
