/*
 * Changes global cache settings for the Set-FACache cmdlet through WMI methods on the first
 * HG_GLOBAL_INFO object. ProcessRecord rejects a call with no settings or with both CacheDeviceId
 * and AdminState, and picks a confirmation message from what is being changed. It then reads the
 * current settings into an HgCacheInfo snapshot. Each requested setting is applied in a fixed
 * order: performance metrics, persistence, cache device, cache mode, and last the admin state.
 * Invalid values or a wrong cache state produce non-terminating errors, so the other settings
 * still go through.
 */
namespace flashaccel
{
    using System;
    using System.Management;
    using System.Management.Automation;
    using System.Linq;

    [Cmdlet(VerbsCommon.Set, "FACache", SupportsShouldProcess = true)]
    public class SetHgCacheCommand : flashaccel.CommandBase
    {
        private string adminstate;
        /// <summary>
        /// ValidateSet limits AdminState to Enabled or Disabled, in any case, at binding time; the
        /// later AdminStates check tests the same value again.
        /// </summary>
        [Parameter(Mandatory = false, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true)]
        [ValidateSet("Enabled", "Disabled", IgnoreCase = true)]
        public string AdminState
        {
            get { return adminstate; }
            set { adminstate = value; }
        }

        private string cachemode;
        /// <summary>
        /// CacheMode has no ValidateSet, so its value is checked against HgUtility.CacheModes only
        /// when it is applied.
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

        private string persistence;
        /// <summary>
        /// Persistence can change only while the cache is disabled, and unlike the other settings
        /// it is sent even if it already matches.
        /// </summary>
        [Parameter(Mandatory = false, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true)]
        [ValidateSet("Enabled", "Disabled", IgnoreCase = true)]
        public string Persistence
        {
            get { return persistence; }
            set { persistence = value; }
        }

        private string cachedeviceid;
        /// <summary>
        /// Compared exactly, with case, against the current CacheDeviceId; it may not be combined
        /// with AdminState.
        /// </summary>
        [Parameter(Mandatory = false, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true)]
        public string CacheDeviceId
        {
            get { return cachedeviceid; }
            set { cachedeviceid = value; }
        }

        protected override void ProcessRecord()
        {
            try
            {
                HgUtility.HgPSCmdletLog.WriteLine("INFO: Processing Command Set-FACache"
                                                            + " -AdminState " + (this.adminstate == null ? "(null)" : this.adminstate.ToString())
                                                            + " -CacheMode " + (this.cachemode == null ? "(null)" : this.cachemode.ToString())
                                                            + " -CacheDeviceId " + (this.cachedeviceid == null ? "(null)" : this.cachedeviceid.ToString())
                                                            + " -PerfState " + (this.perfstate == null ? "(null)" : this.perfstate.ToString())
                                                            + " -Persistence " + (this.persistence == null ? "(NULL)" : this.persistence.ToString())
                                                            );

                // At least one setting is required; the log line above has already recorded the
                // empty call.
                if (this.cachedeviceid == null && this.adminstate == null && this.cachemode == null && this.perfstate == null && this.persistence == null)
                {
                    this.ThrowTerminatingError(new ErrorRecord(new Exception("No input parameters detected.  Please specify at least one parameter.\n"), "No arguments specified.", ErrorCategory.InvalidArgument, null));
                }

                // The two are mutually exclusive, and this check ends the command before any
                // prompt or WMI call.
                if (this.cachedeviceid != null && this.adminstate != null)
                {
                    this.ThrowTerminatingError(new ErrorRecord(new Exception("CacheDeviceId and AdminState may not be set at the same time.\n\tPlease specify one option or the other.\n"), "Too many parameters specified.", ErrorCategory.InvalidArgument, null));
                }

                if (ShouldProcess("", ""))
                {
                    String message = "This command will modify the cache properties and may effect system performance.";
                    // The confirmation text favors AdminState, then CacheDeviceId; otherwise the
                    // generic message stays, and ValidateSet ensures AdminState is one of the two
                    // compared values.
                    if (this.adminstate != null)
                    {
                        if (this.adminstate.ToLower() == "enabled")
                        {
                            message = "This command will enable caching.";
                        }
                        else if (this.adminstate.ToLower() == "disabled")
                        {
                            message = "This command will disable caching and invalidate all cached data.";
                        }
                    }
                    else if (this.cachedeviceid != null)
                    {
                        message = "This command will change the cache device and may require formatting.";
                    }

                    // Force skips the ShouldContinue prompt but not ShouldProcess, so -WhatIf
                    // still prevents changes.
                    if (this.Force || ShouldContinue("Are you sure you want to perform the operation?", message))
                    {
                        ManagementObjectCollection mgmtObj = HgGetWmiObjects("wmi", "HG_GLOBAL_INFO");
                        foreach (ManagementObject cache in mgmtObj)
                        {
                            // cinfo is a snapshot taken before any change, so later checks of
                            // AdminState in this iteration see the state as it was at the start,
                            // not after SetCacheEnabled.
                            flashaccel.HgCacheInfo cinfo = new HgCacheInfo(cache);

                            // A change is sent only when the requested value differs from the
                            // snapshot, compared in lowercase; for example, PerfState "ENABLED"
                            // against a current "Enabled" sends nothing.
                            if ((this.perfstate != null) && (this.perfstate.ToLower() != cinfo.PerfState.ToLower()))
                            {
                                if (flashaccel.HgUtility.AdminStates.Contains(perfstate, StringComparer.OrdinalIgnoreCase))
                                {
                                    ManagementBaseObject inParams = cache.GetMethodParameters("EnableGlobalPerformanceMetrics");
                                    // AdminStatesHT maps the lowercase name to the value the WMI
                                    // method expects, so the key must be lowercased first.
                                    inParams["PerfState"] = flashaccel.HgUtility.AdminStatesHT[this.perfstate.ToLower()];
                                    this.HgExecuteWmiMethod(cache, "EnableGlobalPerformanceMetrics", inParams);
                                }
                                else
                                {
                                    WriteError(new ErrorRecord(new Exception(String.Format("GlobalPerformanceMetrics parameter Value not valid, valid set " + string.Join(",", flashaccel.HgUtility.AdminStates))), "Invalid Parameter Value", ErrorCategory.NotSpecified, this));
                                }
                            }

                            if (this.persistence != null)
                            {
                                // The cache must already be disabled when the command starts.
                                // Asking for AdminState Disabled in the same call does not help,
                                // because that change runs last and this check uses the snapshot.
                                if (cinfo.AdminState.ToLower() == "disabled")
                                {
                                    if (flashaccel.HgUtility.AdminStates.Contains(persistence, StringComparer.OrdinalIgnoreCase))
                                    {
                                        ManagementBaseObject inParams = cache.GetMethodParameters("EnableCachePersistence");
                                        inParams["Persistence"] = flashaccel.HgUtility.AdminStatesHT[this.persistence.ToLower()];
                                        this.HgExecuteWmiMethod(cache, "EnableCachePersistence", inParams);
                                    }
                                    else
                                    {
                                        WriteError(new ErrorRecord(new Exception(String.Format("EnableDevicePersistence parameter value not valid, valid set " + string.Join(",", flashaccel.HgUtility.AdminStates))), "Invalid Parameter value", ErrorCategory.NotSpecified, this));
                                    }
                                }
                                else
                                {
                                    WriteError(new ErrorRecord(new Exception(String.Format("Cache must be disabled before changing the Persistence state.")), "Invalid cache state.", ErrorCategory.InvalidOperation, this));
                                }
                            }

                            // The same disabled-cache rule as Persistence applies; since
                            // AdminState is rejected alongside CacheDeviceId, the cache has to be
                            // disabled by an earlier call.
                            if (this.cachedeviceid != null && this.cachedeviceid != cinfo.CacheDeviceId)
                            {
                                if (cinfo.AdminState.ToLower() == "disabled")
                                {
                                    ManagementBaseObject inParams = cache.GetMethodParameters("SetCacheDevice");
                                    inParams["CacheDeviceId"] = this.cachedeviceid;
                                    this.HgExecuteWmiMethod(cache, "SetCacheDevice", inParams);
                                }
                                else
                                {
                                    WriteError(new ErrorRecord(new Exception(String.Format("Cache must be disabled before changing CacheDeviceId.")), "Invalid cache state.", ErrorCategory.InvalidOperation, this));
                                }
                            }

                            // The requested mode must appear in HgUtility.CacheModes, ignoring
                            // case, before CacheModeHT converts its lowercase form to the WMI
                            // value.
                            if ((this.cachemode != null) && (this.cachemode.ToLower() != cinfo.CacheMode.ToLower()))
                            {
                                if (flashaccel.HgUtility.CacheModes.Contains(this.cachemode, StringComparer.OrdinalIgnoreCase))
                                {
                                    ManagementBaseObject inParams = cache.GetMethodParameters("SetGlobalCacheMode");
                                    inParams["CacheMode"] = flashaccel.HgUtility.CacheModeHT[this.cachemode.ToLower()];
                                    this.HgExecuteWmiMethod(cache, "SetGlobalCacheMode", inParams);
                                }
                                else
                                {
                                    WriteError(new ErrorRecord(new Exception(String.Format("GlobalCacheMode parameter Value not valid, valid set " + string.Join(",", flashaccel.HgUtility.CacheModes))), "Invalid Parameter Value", ErrorCategory.NotSpecified, this));
                                }

                            }

                            // Applied last, so enabling or disabling the cache happens after every
                            // other setting in this call has been sent.
                            if ((this.adminstate != null) && (this.adminstate.ToLower() != cinfo.AdminState.ToLower()))
                            {
                                if (flashaccel.HgUtility.AdminStates.Contains(adminstate, StringComparer.OrdinalIgnoreCase))
                                {
                                    ManagementBaseObject inParams = cache.GetMethodParameters("SetCacheEnabled");
                                    inParams["CacheState"] = flashaccel.HgUtility.AdminStatesHT[this.adminstate.ToLower()];
                                    this.HgExecuteWmiMethod(cache, "SetCacheEnabled", inParams);
                                }
                                else
                                {
                                    WriteError(new ErrorRecord(new Exception(String.Format("GlobalCacheState parameter Value not valid, valid set " + string.Join(",", flashaccel.HgUtility.AdminStates))), "Invalid Parameter Value", ErrorCategory.NotSpecified, this));
                                }
                            }
                            // Only the first HG_GLOBAL_INFO object is changed; any further ones
                            // are left as they are.
                            break;
                        }
                    }
                }
            }
            catch (ManagementException ex)
            {
                HgUtility.HgPSCmdletLog.WriteLine("ERROR: Set-FACache Command failed reason = " + ex.Message);
                this.HgHandleWmiMangementException(ex);
            }
            catch (Exception ex)
            {
                HgUtility.HgPSCmdletLog.WriteLine("ERROR: Set-FACache Command failed reason = " + ex.Message);
                // Any other exception is logged and reported as a terminating error with category
                // NotSpecified.
                this.ThrowTerminatingError(new ErrorRecord(ex, "Operation failed to complete.", ErrorCategory.NotSpecified, this));
            }
        }
    }
}
