/*
 * Reads the cache's global WMI object and writes views of it to the pipeline. HgCacheInfo flattens
 * one HG_GLOBAL_INFO instance: its nested BuildVersion, CacheStates and CacheScsiData objects
 * become strings and numbers through the HgUtility lookup tables. Get-FACache picks the views from
 * its parameter set and handles only the first instance returned.
 */
using System;
using System.Management.Automation;
using System.Management;
using Microsoft.Win32;

namespace flashaccel
{
    public class HgCacheInfo
    {
        public string BuildVersion;
        public string CacheDeviceId;
        public string CacheDeviceNaaId;
        public string CacheDeviceSN;
        public string AdminState;
        public string OperationalState;
        public string OperStateMessage;
        public string CacheMode;
        public string PerfState;
        public string Persistence;
        public ulong? Sectors;
        public uint? SectorSize;
        public ulong? CurrentGenId;

        /// <summary>
        /// Every property is read through HgUtility.GetPropertyValue; nested objects are fetched
        /// first, then read for their own fields.
        /// </summary>
        public HgCacheInfo(ManagementObject HG_GLOBAL_INFO)
        {
            ManagementBaseObject BuildVersion = HgUtility.GetPropertyValue<ManagementBaseObject>(HG_GLOBAL_INFO, "BuildVersion");
            if (BuildVersion != null)
            {
                this.BuildVersion = HgUtility.GetPropertyValue<uint?>(BuildVersion, "MajorVersion").Value.ToString() +
                    @"." + HgUtility.GetPropertyValue<uint?>(BuildVersion, "MinorVersion").Value.ToString() +
                    @"." + HgUtility.GetPropertyValue<uint?>(BuildVersion, "ProductBuild").Value.ToString() +
                    @"." + HgUtility.GetPropertyValue<uint?>(BuildVersion, "BuildVersion").Value.ToString();
            }
            CacheDeviceId = HgUtility.GetPropertyValue<string>(HG_GLOBAL_INFO, "CacheDeviceId");
            CacheDeviceSN = HgUtility.GetPropertyValue<string>(HG_GLOBAL_INFO, "CacheDeviceSN");


            CacheDeviceNaaId = HgUtility.HexStreamToString(HgUtility.GetPropertyValue<byte[]>(HG_GLOBAL_INFO, "CacheDeviceNaaId"), 16);

            ManagementBaseObject state = HgUtility.GetPropertyValue<ManagementBaseObject>(HG_GLOBAL_INFO, "CacheStates");
            // Convert.ToByte turns the boolean flag into 0 or 1, which indexes AdminStates, so
            // false picks entry 0 and true picks entry 1. A missing flag makes .Value throw, and
            // the command fails.
            AdminState = HgUtility.AdminStates[Convert.ToByte(HgUtility.GetPropertyValue<bool?>(state, "AdminState").Value)];

            // OperationalState and CacheMode stay null when the property is null; otherwise the
            // byte value indexes the matching table.
            OperationalState = (HgUtility.GetPropertyValue<byte?>(state, "OperationalState") == null) ?
                               null : HgUtility.OperationalStates[HgUtility.GetPropertyValue<byte?>(state, "OperationalState").Value];
            OperStateMessage = HgUtility.GetPropertyValue<string>(state, "OperStateMessage");
            CacheMode = (HgUtility.GetPropertyValue<byte?>(state, "CacheMode") == null) ?
                        null : HgUtility.CacheModes[HgUtility.GetPropertyValue<byte?>(state, "CacheMode").Value];
            // PerfEnabled and Persistence reuse the AdminStates table for their labels, with the
            // same 0 and 1 indexing.
            PerfState = HgUtility.AdminStates[Convert.ToByte(HgUtility.GetPropertyValue<bool?>(HG_GLOBAL_INFO, "PerfEnabled").Value)];
            Persistence = HgUtility.AdminStates[Convert.ToByte(HgUtility.GetPropertyValue<bool?>(HG_GLOBAL_INFO, "Persistence").Value)];
            ManagementBaseObject scsiData = HgUtility.GetPropertyValue<ManagementBaseObject>(HG_GLOBAL_INFO, "CacheScsiData");
            Sectors = HgUtility.GetPropertyValue<ulong?>(scsiData, "LogicalBlockAddress");
            SectorSize = HgUtility.GetPropertyValue<uint?>(scsiData, "SectorSize");
            CurrentGenId = HgUtility.GetPropertyValue<ulong?>(HG_GLOBAL_INFO, "CurrentGenId");


        }
    }

    [Cmdlet("Get", "FACache", DefaultParameterSetName = "None")]
    [OutputType(typeof(HgCacheInfo), ParameterSetName = new string[] { "None" })]
    [OutputType(typeof(HgCacheMetrics), ParameterSetName = new string[] { "Metrics" })]
    [OutputType(typeof(HgFormatInfo), ParameterSetName = new string[] { "FormatInfo" })]
    [OutputType(typeof(HgCacheInfo), typeof(HgFormatInfo), typeof(HgCacheMetrics), ParameterSetName = new string[] { "Detailed" })]
    public class GetHgCacheCommand : CommandBase
    {
        // Each switch belongs to its own parameter set, so at most one is set; with none of them
        // the set is "None".
        bool metrics = false;
        bool detailed = false;
        bool formatInfo = false;

        [Parameter(Mandatory = false,
                    ParameterSetName = "Metrics",
                    ValueFromPipeline = true,
                    ValueFromPipelineByPropertyName = true)]
        public SwitchParameter Metrics
        {
            set { metrics = value; }
            get { return metrics; }
        }

        [Parameter(Mandatory = false,
                    ParameterSetName = "Detailed",
                    ValueFromPipeline = true,
                    ValueFromPipelineByPropertyName = true)]
        public SwitchParameter Detailed
        {
            set { detailed = value; }
            get { return detailed; }
        }

        [Parameter(Mandatory = false,
                    ParameterSetName = "FormatInfo",
                    ValueFromPipeline = true,
                    ValueFromPipelineByPropertyName = true)]
        public SwitchParameter FormatInfo
        {
            set { formatInfo = value; }
            get { return formatInfo; }
        }

        protected override void ProcessRecord()
        {
            try
            {
                HgUtility.HgPSCmdletLog.WriteLine("INFO: Processing Command Get-FACache -Metrics " + metrics.ToString() +
                                                " -Detailed " + detailed.ToString() +
                                                " -FormatInfo " + formatInfo.ToString());

                 foreach (ManagementObject cache in HgGetWmiObjects("wmi",
                                                "HG_GLOBAL_INFO"))
                                    {
                                        // Views written by case: no switch gives HgCacheInfo,
                                        // -FormatInfo gives HgFormatInfo, -Metrics gives
                                        // HgCacheMetrics, and -Detailed gives all three in that
                                        // order.
                                        if (detailed || (ParameterSetName == "None")) {
                                            HgCacheInfo cacheInfo = new HgCacheInfo(cache);
                                            WriteObject(cacheInfo, true);
                                        }

                                        if (detailed || formatInfo) {
                                            HgFormatInfo hgFormatInfo = new HgFormatInfo(cache);
                                            WriteObject(hgFormatInfo, true);
                                        }

                                        // Leaves before building metrics unless -Detailed or
                                        // -Metrics is set.
                                        if (!detailed && !metrics) break;

                                        HgCacheMetrics cacheMetrics = new HgCacheMetrics(cache);
                                        WriteObject(cacheMetrics, true);

                                        // Only the first HG_GLOBAL_INFO instance is reported.
                                        break;
                                    }
                            
                
            }
            catch (ManagementException e)
            {
                HgUtility.HgPSCmdletLog.WriteLine("ERROR: Get-FACache Command failed reason = " + e.Message);
                HgHandleWmiMangementException(e);
            }
            catch (Exception e)
            {
                // This catch also covers a failed .Value read in HgCacheInfo, which ends the
                // command with a NotSpecified terminating error.
                HgUtility.HgPSCmdletLog.WriteLine("ERROR: Get-FACache Command failed reason = " + e.Message);
                ThrowTerminatingError(new ErrorRecord(e, "Operation failed to complete.", ErrorCategory.NotSpecified, this));
            }
        }
    }
}
