//////
//
//   SetHgOptions.cs
//
//   implements the Cmdlet class
//
//


using System;
using System.Management;
using System.Linq;
using System.Management.Automation;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace flashaccel
{
	//////////////////////////////////////////////////////////////////////

	[Cmdlet(VerbsCommon.Set, "FAOptions", SupportsShouldProcess=true)]
    public class SetHgOptionsCommand:CommandBase
    {

        /// <summary>
        /// Null means the parameter was not given; ProcessRecord writes DefaultDeviceState only
        /// when this field is non-null.
        /// </summary>
        private string defaultdevicestate;

        /// <summary>
        /// ValidateSet rejects other values during binding, ignoring case, before ProcessRecord
        /// runs. ProcessRecord repeats the same check against HgUtility.AdminStates.
        /// </summary>
        [ValidateSet("Enabled", "Disabled", IgnoreCase = true)]
        [Parameter(
        Mandatory = false,
        ValueFromPipeline = true,
        ValueFromPipelineByPropertyName = true)]
        public string DefaultDeviceState
        {
            get
            {
                return defaultdevicestate;
            }
            set
            {
                defaultdevicestate = value;
            }
        }

        /// <summary>
        /// Unlike the state parameters, this one has no ValidateSet, so any string binds.
        /// ProcessRecord rejects names outside HgUtility.CacheModes with an ArgumentException.
        /// </summary>
        private string defaultdevicecachemode;

   		[Parameter(
        Mandatory = false,
        ValueFromPipeline = true,
        ValueFromPipelineByPropertyName = true)]
        public string DefaultDeviceCacheMode
        {
            get
            {
                return defaultdevicecachemode;
            }
            set
            {
                defaultdevicecachemode = value;
            }
        }

        /// <summary>
        /// The value is mapped through HgUtility.AdminStatesHT, so "Enabled" is stored in WMI as
        /// the boolean true, not as 1.
        /// </summary>
        private string checksumenabled;

        [Parameter(
        Mandatory = false,
        ValueFromPipeline = true,
        ValueFromPipelineByPropertyName = true)]
        [ValidateSet("Enabled", "Disabled", IgnoreCase = true)]
        public string ChecksumEnabled
        {
            get
            {
                return checksumenabled;
            }
            set
            {
                checksumenabled = value;
            }
        }

        /// <summary>
        /// The value is checked in ProcessRecord against HgUtility.EventLogLevels and converted
        /// through EventLogLevelHT, so "Warning" becomes 3.
        /// </summary>
        private string eventloglevel;

        [Parameter(
        Mandatory = false,
        ValueFromPipeline = true,
        ValueFromPipelineByPropertyName = true)]
        public string EventLogLevel
        {
            get
            {
                return eventloglevel;
            }
            set
            {
                eventloglevel = value;
            }
        }

        /// <summary>
        /// The nullable field records whether the parameter was given, while the public property is
        /// a plain UInt32 for binding. Reading the getter before any value is set casts null and
        /// throws InvalidOperationException, which is why ProcessRecord reads the fields directly.
        /// </summary>
        private UInt32? metricsresetinterval = null;

        [Parameter(
        Mandatory = false,
        ValueFromPipeline = true,
        ValueFromPipelineByPropertyName = true)]
        public UInt32 MetricsResetInterval
        {
            get
            {
                return (UInt32)metricsresetinterval;
            }
            set
            {
                metricsresetinterval = value;
            }
        }

        /// <summary>
        /// An explicit 0 counts as a real value and is written; only a parameter that was never
        /// given stays null and is skipped.
        /// </summary>
        private UInt32? genidinterval = null;

        [Parameter(
        Mandatory = false,
        ValueFromPipeline = true,
        ValueFromPipelineByPropertyName = true)]
        public UInt32 GenIdInterval
        {
            get
            {
                return (UInt32)genidinterval;
            }
            set
            {
                genidinterval = value;
            }
        }

        /// <summary>
        /// The value is passed to WMI unchanged, with no range check here, so any UInt32 from 0 to
        /// 4294967295 is accepted.
        /// </summary>
        private UInt32? iotimeout = null;

        [Parameter(
        Mandatory = false,
        ValueFromPipeline = true,
        ValueFromPipelineByPropertyName = true)]
        public UInt32 IoTimeout
        {
            get
            {
                return (UInt32)iotimeout;
            }
            set
            {
                iotimeout = value;
            }
        }

       private UInt32? ioretryinterval = null;

        [Parameter(
        Mandatory = false,
        ValueFromPipeline = true,
        ValueFromPipelineByPropertyName = true)]
        public UInt32 IoRetryInterval
        {
            get
            {
                return (UInt32)ioretryinterval;
            }
            set
            {
                ioretryinterval = value;
            }
        }

        private UInt32? ioretrycount = null;

 		[Parameter(
        Mandatory = false,
        ValueFromPipeline = true,
        ValueFromPipelineByPropertyName = true)]
        public UInt32 IoRetryCount
        {
            get
            {
                return (UInt32)ioretrycount;
            }
            set
            {
                ioretrycount = value;
            }
        }

        /// <summary>
        /// The value is sent as given; this command does not compare MinReadSize with MaxReadSize.
        /// </summary>
        private UInt32? minreadsize = null;

        [Parameter(
        Mandatory = false,
        ValueFromPipeline = true,
        ValueFromPipelineByPropertyName = true)]
        public UInt32 MinReadSize
        {
            get
            {
                return (UInt32)minreadsize;
            }
            set
            {
                minreadsize = value;
            }
        }

        private UInt32? maxreadsize = null;

       [Parameter(
        Mandatory = false,
        ValueFromPipeline = true,
        ValueFromPipelineByPropertyName = true)]
        public UInt32 MaxReadSize
        {
            get
            {
                return (UInt32)maxreadsize;
            }
            set
            {
                maxreadsize = value;
            }
        }

        /// <summary>
        /// As with the read sizes, MinWriteSize and MaxWriteSize are set independently and never
        /// compared here.
        /// </summary>
        private UInt32? minwritesize = null;

		[Parameter(
        Mandatory = false,
        ValueFromPipeline = true,
        ValueFromPipelineByPropertyName = true)]
        public UInt32 MinWriteSize
        {
            get
            {
                return (UInt32)minwritesize;
            }
            set
            {
                minwritesize = value;
            }
        }

        private UInt32? maxwritesize = null;

        [Parameter(
        Mandatory = false,
        ValueFromPipeline = true,
        ValueFromPipelineByPropertyName = true)]
        public UInt32 MaxWriteSize
        {
            get
            {
                return (UInt32)maxwritesize;
            }
            set
            {
                maxwritesize = value;
            }
        }
    
       private UInt32? writeqlimit = null;

       [Parameter(
        Mandatory = false,
        ValueFromPipeline = true,
        ValueFromPipelineByPropertyName = true)]
        public UInt32 WriteQLimit
        {
            get
            {
                return (UInt32)writeqlimit;
            }
            set
            {
                writeqlimit = value;
            }
        }
 
        /// <summary>
        /// When this parameter is omitted, the property is never set on the WMI object, so Put
        /// leaves the stored value unchanged.
        /// </summary>
        private UInt32? blockusagethreshold = null;

       [Parameter(
        Mandatory = false,
        ValueFromPipeline = true,
        ValueFromPipelineByPropertyName = true)]
        public UInt32 BlockUsageThreshold
        {
            get
            {
                return (UInt32)blockusagethreshold;
            }
            set
            {
                blockusagethreshold = value;
            }
        }

        /// <summary>
        /// The minimum and maximum chunk thresholds are also set without comparing one to the
        /// other.
        /// </summary>
        private UInt32? chunkminblockthreshold = null;

        [Parameter(
        Mandatory = false,
        ValueFromPipeline = true,
        ValueFromPipelineByPropertyName = true)]
        public UInt32 ChunkMinBlockThreshold
        {
            get
            {
                return (UInt32)chunkminblockthreshold;
            }
            set
            {
                chunkminblockthreshold = value;
            }
        }

        private UInt32? chunkmaxblockthreshold = null;

        [Parameter(
        Mandatory = false,
        ValueFromPipeline = true,
        ValueFromPipelineByPropertyName = true)]
        public UInt32 ChunkMaxBlockThreshold
        {
            get
            {
                return (UInt32)chunkmaxblockthreshold;
            }
            set
            {
                chunkmaxblockthreshold = value;
            }
        }

        // override the ProcessRecord() method...
        protected override void ProcessRecord()
        {
            try
            {
                // Absent strings are logged as "(null)", but an absent nullable number prints as
                // an empty string. So "-IoTimeout  -IoRetryInterval 5" means IoTimeout was not
                // given and IoRetryInterval was 5.
                HgUtility.HgPSCmdletLog.WriteLine("INFO: Processing Command Set-FAOptions -DefaultDeviceState "
                    + ((defaultdevicestate == null) ? "(null)" : defaultdevicestate.ToString())
                    + " -DefaultDeviceCacheMode "
                    + ((defaultdevicecachemode == null) ? "(null)" : defaultdevicecachemode.ToString())
                    + " -EventLogLevel "
                    + ((eventloglevel == null) ? "(null)" : eventloglevel.ToString())
                    + " -ChecksumEnabled "
                    + ((checksumenabled == null) ? "(null)" : checksumenabled.ToString())
                    + " -MetricsResetInterval "
                    + metricsresetinterval.ToString()
                    + " -GenIdInterval "
                    + genidinterval.ToString()
                    + " -IoTimeout "
                    + iotimeout.ToString()
                    + " -IoRetryInterval "
                    + ioretryinterval.ToString()
                    + " -IoRetryCount "
                    + ioretrycount.ToString()
                    + " -MinReadSize "
                    + minreadsize.ToString()
                    + " -MaxReadSize "
                    + maxreadsize.ToString()
                    + " -MinWriteSize "
                    + minwritesize.ToString()
                    + " -MaxWriteSize "
                    + maxwritesize.ToString()
                    + " -WriteQLimit "
                    + writeqlimit.ToString()
                    + " -BlockUsageThreshold "
                    + blockusagethreshold.ToString()
                    + " -ChunkMinBlockthreshold "
                    + chunkminblockthreshold.ToString()
                    + " -ChunkMaxBlockThreshold "
                    + chunkmaxblockthreshold.ToString());

                // If every field is still null, no parameter was bound, and the command stops with
                // an InvalidArgument error before any WMI access.
                if (defaultdevicestate == null
                    && defaultdevicecachemode == null
                    && eventloglevel == null
                    && checksumenabled == null
                    && metricsresetinterval == null
                    && genidinterval == null
                    && iotimeout == null
                    && ioretrycount == null
                    && ioretryinterval == null
                    && minreadsize == null
                    && maxreadsize == null
                    && minwritesize == null
                    && maxwritesize == null
                    && writeqlimit == null
                    && blockusagethreshold == null
                    && chunkmaxblockthreshold == null
                    && chunkminblockthreshold == null)
                {
                    ThrowTerminatingError(new ErrorRecord(
                        new Exception("No input parameters detected.  Please specify at least one parameter.\n"),
                        "No arguments specified.",
                        ErrorCategory.InvalidArgument,
                        null));
                }

                // This returns false under -WhatIf, so no WMI object is fetched or changed.
                if (ShouldProcess("", ""))
                {
                    // Force skips the confirmation prompt. Otherwise the user must accept
                    // ShouldContinue's question, and declining ends the command with no change and
                    // no error.
                    if (Force || ShouldContinue("Are you sure you want to perform the operation?",
                    "This command will modify the internal operation of the cache."))
                    {
                        // Make the WMI call
                        foreach (ManagementObject mo in HgGetWmiObjects("WMI", "HG_GLOBAL_OPTIONS"))
                        {
                            // Only the first HG_GLOBAL_OPTIONS object returned is changed, because
                            // the loop breaks after Put. If none is returned, nothing is written
                            // and no error is raised.
                            if (defaultdevicestate != null)
                            {
                                // The array check ignores case, and the lowercased text is then
                                // the hashtable key. For example, "ENABLED" passes, lowers to
                                // "enabled" and stores true.
                                if (HgUtility.AdminStates.Contains(defaultdevicestate, StringComparer.OrdinalIgnoreCase))
                                {
                                    HgSetPropertyValue(mo, "DefaultDeviceState", HgUtility.AdminStatesHT[defaultdevicestate.ToLower()]);
                                }
                                else
                                {
                                    // An invalid value throws before Put, so properties already
                                    // set on mo in this pass stay local and nothing reaches WMI.
                                    // The general catch below turns the exception into a
                                    // terminating error.
                                    throw new ArgumentException("DefaultDeviceState parameter not valid, valid set " + string.Join(", ", HgUtility.AdminStates));
                                }
                            }
                            if (defaultdevicecachemode != null)
                            {
                                // The accepted names are PassThru, WriteAround and WriteThru in
                                // any letter case; anything else, including an abbreviation,
                                // throws.
                                if (HgUtility.CacheModes.Contains(defaultdevicecachemode, StringComparer.OrdinalIgnoreCase))
                                {
                                    // For example, "WriteAround" lowers to "writearound", which
                                    // CacheModeHT maps to the Int32 1.
                                    HgSetPropertyValue(mo, "DefaultDeviceCacheMode", HgUtility.CacheModeHT[defaultdevicecachemode.ToLower()]);
                                }
                                else
                                {
                                    throw new ArgumentException("DefaultDeviceCacheMode parameter not valid, valid set " + string.Join(", ", HgUtility.CacheModes));
                                }
                            }
                            if (eventloglevel != null)
                            {
                                if (HgUtility.EventLogLevels.Contains(eventloglevel, StringComparer.OrdinalIgnoreCase))
                                {
                                    // "Informational" lowers to "informational" and is stored as
                                    // 4; "Info" fails the array check and throws.
                                    HgSetPropertyValue(mo, "EventLogLevel", HgUtility.EventLogLevelHT[eventloglevel.ToLower()]);
                                }
                                else
                                {
                                    throw new ArgumentException("EventLogLevel parameter not valid, valid set " + string.Join(", ", HgUtility.EventLogLevels));
                                }
                            }
                            if (checksumenabled != null)
                            {
                                if (HgUtility.AdminStates.Contains(checksumenabled, StringComparer.OrdinalIgnoreCase))
                                {
                                    // This uses the same Enabled/Disabled tables as
                                    // DefaultDeviceState, so the checksum setting is stored as a
                                    // boolean.
                                    HgSetPropertyValue(mo, "ChecksumEnabled", HgUtility.AdminStatesHT[checksumenabled.ToLower()]);
                                }
                                else
                                {
                                    throw new ArgumentException("ChecksumEnabled parameter is not valid, valid set " + string.Join(", ", HgUtility.AdminStates));
                                }
                            }
                            if (metricsresetinterval != null)
                            {
                                // Numeric options need no name mapping: each non-null value is
                                // unwrapped to UInt32 and set as is.
                                HgSetPropertyValue(mo, "MetricsResetInterval", (UInt32)metricsresetinterval);
                            }
                            if (genidinterval != null)
                            {
                                HgSetPropertyValue(mo, "GenIdInterval", (UInt32)genidinterval);
                            }
                            if (iotimeout != null)
                            {
                                HgSetPropertyValue(mo, "IoTimeout", (UInt32)iotimeout);
                            }
                            if (ioretryinterval != null)
                            {
                                HgSetPropertyValue(mo, "IoRetryInterval", (UInt32)ioretryinterval);
                            }
                            if (ioretrycount != null)
                            {
                                HgSetPropertyValue(mo, "IoRetryCount", (UInt32)ioretrycount);
                            }
                            if (minreadsize != null)
                            {
                                HgSetPropertyValue(mo, "MinReadSize", (UInt32)minreadsize);
                            }
                            if (maxreadsize != null)
                            {
                                HgSetPropertyValue(mo, "MaxReadSize", (UInt32)maxreadsize);
                            }
                            if (minwritesize != null)
                            {
                                HgSetPropertyValue(mo, "MinWriteSize", (UInt32)minwritesize);
                            }
                            if (maxwritesize != null)
                            {
                                HgSetPropertyValue(mo, "MaxWriteSize", (UInt32)maxwritesize);
                            }
                            if (writeqlimit != null)
                            {
                                HgSetPropertyValue(mo, "WriteQLimit", (UInt32)writeqlimit);
                            }
                            if (blockusagethreshold != null)
                            {
                                HgSetPropertyValue(mo, "BlockUsageThreshold", (UInt32)blockusagethreshold);
                            }
                            if (chunkminblockthreshold != null)
                            {
                                HgSetPropertyValue(mo, "ChunkMinBlockThreshold", (UInt32)chunkminblockthreshold);
                            }
                            if (chunkmaxblockthreshold != null)
                            {
                                HgSetPropertyValue(mo, "ChunkMaxBlockThreshold", (UInt32)chunkmaxblockthreshold);
                            }
                            // Put commits every property set on mo in one write; SetPropertyValue
                            // alone changes only the local copy.
                            mo.Put();
                            break;
                        }
                    }
                }
            }
            catch (ManagementException ex)
            {
                // WMI failures, including one raised by Put, are logged first and then passed to
                // HgHandleWmiMangementException.
                HgUtility.HgPSCmdletLog.WriteLine("ERROR: Set-FAOptions Command failed reason = " + ex.Message);
                HgHandleWmiMangementException(ex);
            }
            catch (Exception ex)
            {
				// Any other exception, such as an invalid option name, is logged and reraised as a
				// terminating NotSpecified error that carries the original exception.
				HgUtility.HgPSCmdletLog.WriteLine("ERROR: Set-FAOptions Command failed reason = " + ex.Message);
                ThrowTerminatingError(new ErrorRecord(
                    ex,
                    "Operation failed to complete.",
                    ErrorCategory.NotSpecified,
                    this));
            }
        }

        /// <summary>
        /// Failures here are reported as non-terminating errors and not rethrown, so later
        /// properties are still set and Put still runs with the ones that succeeded.
        /// </summary>
        private void HgSetPropertyValue(
           ManagementObject ManagementObject,
           string PropertyName,
           object PropertyValue)
        {
            try
            {
                ManagementObject.SetPropertyValue(PropertyName, PropertyValue);
            }
            catch (Exception ex)
            {
               HgUtility.HgPSCmdletLog.WriteLine("ERROR: Set-FAOptions SetPropertyValue for " + PropertyName + " failed reason = " + ex.Message);
               WriteError(new ErrorRecord(ex, "Failed to set" + PropertyName, ErrorCategory.NotSpecified, this));
            }
        }

        /// <summary>
        /// PowerShell creates the cmdlet through this public parameterless constructor and then
        /// binds parameters to the properties, so nothing needs setting up here.
        /// </summary>
        public SetHgOptionsCommand()
        {
        }
    }

}
