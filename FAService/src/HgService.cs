/*
 * Administers a cache and its devices over WCF: each request becomes a PowerShell command such as
 * Set-FADevice, Set-FACache or Format-FACache, and query results come back as PSObjects that are
 * mapped into result objects. Every operation that does work first calls HgCheckAuthorization
 * inside its own try block. A caller who is not an administrator, and any other failure, therefore
 * ends in HgHandleException, which logs the exception and rethrows it as a typed
 * FaultException<HgFaultException>. Request enums are sent as strings taken by index from
 * HgConstants arrays, and returned strings are mapped back to enums through HgConstants hashtables
 * after lower-casing. HgGetCacheInfo also attaches to each device the volume names mounted on it,
 * which HgGetMountPointsForDisks gathers from WMI and a volume-extents device control call.
 */
using System;
using System.Text.RegularExpressions;
using System.Security.Principal;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Security;
using System.ServiceModel;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Collections.ObjectModel;
using System.Management.Automation;
using System.Management.Automation.Host;
using System.Management.Automation.Runspaces;
using System.Collections;

namespace flashaccel
{
    /// <summary>
    /// The class keeps no fields, so calls share no state: each call builds its own parameter list
    /// and reads the caller from the current WCF security context.
    /// </summary>
    public class HgService : IHgService
    {
        /// <summary>
        /// Throws SecurityException unless the WCF caller's Windows identity is in the local
        /// Administrators group. Callers run it inside their try blocks, so the exception becomes a
        /// FAULT_INVALID_AUTHORIZATION fault rather than escaping raw.
        /// </summary>
        private static void HgCheckAuthorization()
        {
            WindowsIdentity wi = ServiceSecurityContext.Current.WindowsIdentity;
            WindowsPrincipal wp = new WindowsPrincipal(wi);
            // The group is found by its well-known SID and translated to an account name, such as
            // BUILTIN\Administrators on an English system, because IsInRole(string) needs the name
            // and the name can differ between machines while the SID does not.
            SecurityIdentifier sid = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
            string grpName = sid.Translate(typeof(NTAccount)).ToString();

            if (!wp.IsInRole(grpName))
            {
                // The denied account name is logged before the exception is thrown, so refused
                // calls leave a trace even though the client only sees the fault.
                LogUtility.WriteLog("Access denied to " + ServiceSecurityContext.Current.WindowsIdentity.Name);
                throw new SecurityException("Access Denied");
            }
        }

        /// <summary>
        /// Applies per-device settings. Each entry in DeviceStateRequest becomes its own
        /// Set-FADevice call, so entries run in order. If one entry fails, the loop stops there,
        /// and entries before it stay applied.
        /// </summary>
        public void HgSetDeviceState(
            HgSetDeviceStateRequest request)
        {
            try
            {
                HgCheckAuthorization();

                // A null request is rejected as ArgumentException, which HgHandleException maps to
                // FAULT_INVALID_PARAMETER; no command runs.
                if (request == null)
                {
                    throw new ArgumentException();
                }

                foreach (HgDeviceStateInfo di in request.DeviceStateRequest)
                {
                    // A new list for each entry keeps parameters from one device out of the next
                    // device's command.
                    List<KeyValuePair<string, Object>> aParams = new List<KeyValuePair<string, Object>>();
                    // Fields left at NONE are not sent, so the command changes only what the
                    // caller set. The enum's integer value indexes HgConstants.AdminStates to get
                    // the text passed to PowerShell.
                    if (di.PerfState != AdminStateEnum.NONE)
                    {
                        aParams.Add(
                            new KeyValuePair<string, Object>(
                                "PerfState",
                                HgConstants.AdminStates[(int)di.PerfState]));
                    }
                    if (di.CacheMode != CacheModeEnum.NONE)
                    {
                        aParams.Add(
                            new KeyValuePair<string, Object>(
                                "CacheMode",
                                HgConstants.CacheModes[(int)di.CacheMode]));
                    }
                    if (di.CacheState != AdminStateEnum.NONE)
                    {
                        aParams.Add(
                            new KeyValuePair<string, Object>(
                                "AdminState",
                                HgConstants.AdminStates[(int)di.CacheState]));
                    }
                    // The NaaId check runs after the optional fields are gathered but before this
                    // entry's command. A null NaaId stops the loop at this entry, and later
                    // entries are not applied.
                    if (di.NaaId == null)
                    {
                        throw new ArgumentException("NaaId cannot be null");
                    }
                    aParams.Add(
                        new KeyValuePair<string, Object>(
                            "NaaIds",
                            di.NaaId));

                    // Force is passed with a null value rather than a real argument. Every
                    // state-changing call in this class adds it.
                    aParams.Add(
                        new KeyValuePair<string, Object>("Force", null));
                    HgPowerShell.HgExecutePsCommand("Set-FADevice", aParams.ToArray());
                }
            }
            catch (Exception e)
            {
                HgHandleException(e);
            }
        }

        /// <summary>
        /// Cache-wide form of HgSetDeviceState: the same three optional fields, sent once to
        /// Set-FACache with no device ids. For example, PerfState set with CacheMode and CacheState
        /// at NONE sends only PerfState and Force.
        /// </summary>
        public void HgSetCacheState(
            HgSetCacheStateRequest request)
        {
            List<KeyValuePair<string, Object>> aParams = new List<KeyValuePair<string, Object>>();

            try
            {
                HgCheckAuthorization();
                if (request == null)
                {
                    throw new ArgumentException();
                }

                if (request.PerfState != AdminStateEnum.NONE)
                {
                    aParams.Add(
                        new KeyValuePair<string, Object>(
                            "PerfState",
                            HgConstants.AdminStates[(int)request.PerfState]));
                }
                if (request.CacheMode != CacheModeEnum.NONE)
                {
                    aParams.Add(
                        new KeyValuePair<string, Object>(
                            "CacheMode",
                            HgConstants.CacheModes[(int)request.CacheMode]));
                }
                if (request.CacheState != AdminStateEnum.NONE)
                {
                    aParams.Add(
                        new KeyValuePair<string, Object>(
                            "AdminState",
                            HgConstants.AdminStates[(int)request.CacheState]));
                }

                aParams.Add(
                   new KeyValuePair<string, Object>("Force", null));
                HgPowerShell.HgExecutePsCommand("Set-FACache", aParams.ToArray());
            }
            catch (Exception e)
            {
                HgHandleException(e);
            }
        }

        /// <summary>
        /// Sets the cache device id by passing CacheDeviceId to Set-FACache. A null request or null
        /// CacheIdentifier is a parameter fault, and no command runs.
        /// </summary>
        public void HgSetCacheIdentifier(
            HgSetCacheIdentifierRequest request)
        {
            try
            {
                HgCheckAuthorization();
                if (request == null)
                {
                    throw new ArgumentException();
                }

                if (request.CacheIdentifier == null)
                {
                    throw new ArgumentException("CacheIdentifier cannot be null");
                }

                HgPowerShell.HgExecutePsCommand("Set-FACache", new KeyValuePair<string, Object>("CacheDeviceId", request.CacheIdentifier), new KeyValuePair<string, Object>("Force", null));
            }
            catch (Exception e)
            {
                HgHandleException(e);
            }
        }

        /// <summary>
        /// When the request or its NaaIds is null, Reset-FADevice runs with only Force and no
        /// device filter; unlike the setters, a null request is not an error here. Otherwise the
        /// ids are joined with commas into one NaaIds string, so ["a1", "b2"] becomes "a1,b2".
        /// </summary>
        public void HgResetDeviceCache(
            HgResetDeviceCacheRequest request)
        {
            try
            {
                HgCheckAuthorization();
                if (request == null || request.NaaIds == null)
                {
                    HgPowerShell.HgExecutePsCommand("Reset-FADevice",
                        new KeyValuePair<string, Object>("Force", null));

                }
                else
                {
                    // An empty NaaIds collection is not null, so it takes this branch, and
                    // string.Join sends an empty string as NaaIds.
                    HgPowerShell.HgExecutePsCommand("Reset-FADevice",
                                                new KeyValuePair<string, Object>("NaaIds", string.Join(",", request.NaaIds.ToArray())),
                                                new KeyValuePair<string, Object>("Force", null));
                }
            }
            catch (Exception e)
            {
                HgHandleException(e);
            }
        }

        /// <summary>
        /// Uses the same null handling and comma join as HgResetDeviceCache, but runs
        /// Clear-FAMetrics. A null request or null NaaIds sends only Force.
        /// </summary>
        public void HgClearPerfMetrics(
            HgClearPerfMetricsRequest request)
        {
            try
            {
                HgCheckAuthorization();

                if (request == null || request.NaaIds == null)
                {
                    HgPowerShell.HgExecutePsCommand("Clear-FAMetrics",
                        new KeyValuePair<string, Object>("Force", null));

                }
                else
                {
                    HgPowerShell.HgExecutePsCommand("Clear-FAMetrics",
                                                new KeyValuePair<string, Object>("NaaIds", string.Join(",", request.NaaIds.ToArray())),
                                                new KeyValuePair<string, Object>("Force", null));
                }
            }
            catch (Exception e)
            {
                HgHandleException(e);
            }
        }

        /// <summary>
        /// Builds Set-FAOptions parameters from request.CacheOptions and sends only the options
        /// that were set: enum fields are skipped at NONE, and MetricsResetInterval is skipped when
        /// null.
        /// </summary>
        public void HgSetCacheOptions(
            HgSetCacheOptionsRequest request)
        {
            List<KeyValuePair<string, Object>> aParams = new List<KeyValuePair<string, Object>>();

            try
            {
                HgCheckAuthorization();
                if (request == null)
                {
                    throw new ArgumentException();
                }

                if (request.CacheOptions.DefaultDeviceState != AdminStateEnum.NONE)
                {
                    aParams.Add(
                        new KeyValuePair<string, Object>(
                            "DefaultDeviceState",
                            HgConstants.AdminStates[(int)request.CacheOptions.DefaultDeviceState]));
                }
                if (request.CacheOptions.DefaultDeviceCacheMode != CacheModeEnum.NONE)
                {
                    aParams.Add(
                        new KeyValuePair<string, Object>(
                            "DefaultDeviceCacheMode",
                            HgConstants.CacheModes[(int)request.CacheOptions.DefaultDeviceCacheMode]));
                }
                // EventLogLevel has its own lookup array, HgConstants.EventLogLevels, indexed by
                // the enum value in the same way as the state and mode arrays.
                if (request.CacheOptions.EventLogLevel != EventLogLevelEnum.NONE)
                {
                    aParams.Add(
                        new KeyValuePair<string, Object>(
                            "EventLogLevel",
                            HgConstants.EventLogLevels[(int)request.CacheOptions.EventLogLevel]));
                }
                // MetricsResetInterval is nullable. A set value is cast to uint and sent as
                // decimal text, so 3600 becomes "3600".
                if (request.CacheOptions.MetricsResetInterval != null)
                {
                    aParams.Add(
                        new KeyValuePair<string, Object>(
                            "MetricsResetInterval",
                            ((uint)request.CacheOptions.MetricsResetInterval).ToString()));
                }
                if (request.CacheOptions.ChecksumEnabled != AdminStateEnum.NONE)
                {
                    aParams.Add(
                        new KeyValuePair<string, Object>(
                            "ChecksumEnabled",
                            HgConstants.AdminStates[(int)request.CacheOptions.ChecksumEnabled]));
                }

                aParams.Add(
                   new KeyValuePair<string, Object>("Force", null));
                HgPowerShell.HgExecutePsCommand("Set-FAOptions", aParams.ToArray());
            }
            catch (Exception e)
            {
                HgHandleException(e);
            }
        }

        /// <summary>
        /// Returns global cache state plus per-device details. The get-facache output is read by
        /// position: element 0 gives state and identity, element 1 gives FormatInfo and element 2
        /// gives Metrics, so the command must return its objects in that order.
        /// </summary>
        public HgGetCacheInfoResult HgGetCacheInfo(
            HgGetCacheInfoRequest request)
        {

            try
            {
                HgCheckAuthorization();
                Collection<PSObject> retCache = HgPowerShell.HgExecutePsCommand("get-facache", new KeyValuePair<string, Object>("detailed", null));
                if (retCache == null)
                {
                    // No cache output returns null for the whole call, not a partial result, and
                    // get-fadevice is never run.
                    return null;
                }

                HgGetCacheInfoResult result = new HgGetCacheInfoResult();
                result.GlobalCacheInfo = new GlobalCacheInfo();

                result.GlobalCacheInfo.BuildVersion = GetPropertyValue<string>(retCache[0], "BuildVersion");
                // Each state string is lower-cased before the HgConstants hashtable lookup, so
                // "Enabled" and "enabled" hit the same key. The boxed value found is then cast to
                // the enum type.
                result.GlobalCacheInfo.AdminState = (AdminStateEnum)HgConstants.AdminStatesHT[GetPropertyValue<string>(retCache[0], "AdminState").ToLower()];
                result.GlobalCacheInfo.CacheMode = (CacheModeEnum)HgConstants.CacheModesHT[GetPropertyValue<string>(retCache[0], "CacheMode").ToLower()];
                result.GlobalCacheInfo.Identifier = GetPropertyValue<string>(retCache[0], "CacheDeviceId");
                result.GlobalCacheInfo.OperationalState = (OperationalStateEnum)HgConstants.CacheOpStatesHT[GetPropertyValue<string>(retCache[0], "OperationalState").ToLower()];
                result.GlobalCacheInfo.OpStateMsg = GetPropertyValue<string>(retCache[0], "OperStateMessage");
                // Numeric fields go through GetPropertyValue, which unboxes, so the PowerShell
                // value must already have the requested type. An int read as ulong, for example,
                // is logged and gives 0.
                result.GlobalCacheInfo.Sectors = GetPropertyValue<ulong>(retCache[0], "Sectors");
                result.GlobalCacheInfo.SectorSize = GetPropertyValue<uint>(retCache[0], "SectorSize");
                result.GlobalCacheInfo.PerfState = (AdminStateEnum)HgConstants.AdminStatesHT[GetPropertyValue<string>(retCache[0], "PerfState").ToLower()];
                result.GlobalCacheInfo.FormatInfo = new FormatInfo();
                result.GlobalCacheInfo.FormatInfo.ReplacementPolicy = GetPropertyValue<ulong>(retCache[1], "ReplacementPolicy");
                result.GlobalCacheInfo.FormatInfo.BlockSize = GetPropertyValue<uint>(retCache[1], "BlockSize");
                result.GlobalCacheInfo.FormatInfo.BlocksPerChunk = GetPropertyValue<uint>(retCache[1], "BlocksPerChunk");
                result.GlobalCacheInfo.FormatInfo.Chunks = GetPropertyValue<ulong>(retCache[1], "Chunks");
                result.GlobalCacheInfo.FormatInfo.FormattedChunks = GetPropertyValue<ulong>(retCache[1], "FormattedChunks");
                result.GlobalCacheInfo.FormatInfo.UsableBlocks = GetPropertyValue<ulong>(retCache[1], "UsableBlocks");
                result.GlobalCacheInfo.FormatInfo.MaxDevices = GetPropertyValue<uint>(retCache[1], "MaxDevices");
                result.GlobalCacheInfo.Metrics = new CacheMetrics();
                result.GlobalCacheInfo.Metrics.HitLatencyAvg = GetPropertyValue<uint>(retCache[2], "HitLatencyAvg");
                result.GlobalCacheInfo.Metrics.HitLatencyMin = GetPropertyValue<uint>(retCache[2], "HitLatencyMin");
                result.GlobalCacheInfo.Metrics.HitLatencyMax = GetPropertyValue<uint>(retCache[2], "HitLatencyMax");
                result.GlobalCacheInfo.Metrics.ChunkReadCount = GetPropertyValue<ulong>(retCache[2], "ChunkReadCount");
                result.GlobalCacheInfo.Metrics.ChunkOverwriteCount = GetPropertyValue<ulong>(retCache[2], "ChunkOverwriteCount");
                result.GlobalCacheInfo.Metrics.ChunkSkipCount = GetPropertyValue<ulong>(retCache[2], "ChunkSkipCount");
                result.GlobalCacheInfo.Metrics.FullFlushLatencyAvg = GetPropertyValue<uint>(retCache[2], "FullFlushLatencyAvg");
                result.GlobalCacheInfo.Metrics.FullFlushLatencyMin = GetPropertyValue<uint>(retCache[2], "FullFlushLatencyMin");
                result.GlobalCacheInfo.Metrics.FullFlushLatencyMax = GetPropertyValue<uint>(retCache[2], "FullFlushLatencyMax");
                result.GlobalCacheInfo.Metrics.FullFlushCount = GetPropertyValue<ulong>(retCache[2], "FullFlushCount");
                result.GlobalCacheInfo.Metrics.PartialFlushLatencyAvg = GetPropertyValue<uint>(retCache[2], "PartialFlushLatencyAvg");
                result.GlobalCacheInfo.Metrics.PartialFlushLatencyMin = GetPropertyValue<uint>(retCache[2], "PartialFlushLatencyMin");
                result.GlobalCacheInfo.Metrics.PartialFlushLatencyMax = GetPropertyValue<uint>(retCache[2], "PartialFlushLatencyMax");
                result.GlobalCacheInfo.Metrics.PartialFlushCount = GetPropertyValue<ulong>(retCache[2], "PartialFlushCount");
                result.GlobalCacheInfo.Metrics.FailedCacheReadOps = GetPropertyValue<ulong>(retCache[2], "FailedCacheReadOps");
                result.GlobalCacheInfo.Metrics.FailedFullFlushes = GetPropertyValue<ulong>(retCache[2], "FailedFullFlushes");
                result.GlobalCacheInfo.Metrics.FailedPartialFlushes = GetPropertyValue<ulong>(retCache[2], "FailedPartialFlushes");

                // Device details come from a second command. If it returns nothing, the cache part
                // is still returned, with DiskCacheInfoList set to null.
                Collection<PSObject> retDevice = HgPowerShell.HgExecutePsCommand("get-fadevice", new KeyValuePair<string, Object>("detailed", null));
                if (retDevice == null)
                {
                    result.DiskCacheInfoList = null;
                    return result;
                }
                // The mount table is built once per call and shared by every device below. If the
                // volume scan failed it is null, and every DriveLetters value is then null.
                Hashtable DiskMounts = HgGetMountPointsForDisks();
                result.DiskCacheInfoList = new List<DiskCacheInfo>();
                foreach (PSObject pso in retDevice)
                {
                    // When a NaaIds filter is given, devices whose NaaId is not in it are skipped.
                    // A null request or null NaaIds keeps every device.
                    if (request != null && request.NaaIds != null && !request.NaaIds.Contains(GetPropertyValue<string>(pso, "NaaId")))
                    {
                        continue;
                    }

                    DiskCacheInfo dci = new DiskCacheInfo();
                    dci.AdminState = (AdminStateEnum)HgConstants.AdminStatesHT[GetPropertyValue<string>(pso, "AdminState").ToLower()];
                    dci.CacheMode = (CacheModeEnum)HgConstants.CacheModesHT[GetPropertyValue<string>(pso, "CacheMode").ToLower()];
                    dci.DiskID = GetPropertyValue<string>(pso, "Disk");
                    // The disk id is lower-cased for the lookup, so a Disk value of "Disk1" would
                    // find the key "disk1" that HgGetMountPointsForDisks builds.
                    dci.DriveLetters = HgGetMountFromDisk(DiskMounts, dci.DiskID);
                    dci.OperationalState = (OperationalStateEnum)HgConstants.CacheOpStatesHT[GetPropertyValue<string>(pso, "OperationalState").ToLower()];
                    dci.OpStateMsg = GetPropertyValue<string>(pso, "OperStateMessage");
                    dci.PerfState = (AdminStateEnum)HgConstants.AdminStatesHT[GetPropertyValue<string>(pso, "PerfState").ToLower()];
                    dci.NaaId = GetPropertyValue<string>(pso, "NaaId");
                    dci.Metrics = new DeviceMetrics();
                    dci.Metrics.ReadOps = GetPropertyValue<ulong>(pso, "ReadOps");
                    dci.Metrics.SkippedReadOps = GetPropertyValue<ulong>(pso, "SkippedReadOps");
                    dci.Metrics.UnalignedReadOps = GetPropertyValue<ulong>(pso, "UnalignedReadOps");
                    dci.Metrics.OutOfBoundReadOps = GetPropertyValue<ulong>(pso, "OutOfBoundReadOps");
                    dci.Metrics.ReadLatencyPerOp = GetPropertyValue<uint>(pso, "ReadLatencyPerOp");
                    dci.Metrics.ReadBlocks = GetPropertyValue<ulong>(pso, "ReadBlocks");
                    dci.Metrics.ReadLatencyPerBlock = GetPropertyValue<uint>(pso, "ReadLatencyPerBlock");
                    dci.Metrics.ReadBytes = GetPropertyValue<ulong>(pso, "ReadBytes");
                    dci.Metrics.ReadLargeCount = GetPropertyValue<uint>(pso, "ReadLargeCount");
                    dci.Metrics.ReadMediumCount = GetPropertyValue<uint>(pso, "ReadMediumCount");
                    dci.Metrics.ReadSmallCount = GetPropertyValue<uint>(pso, "ReadSmallCount");
                    dci.Metrics.ReadXLargeCount = GetPropertyValue<uint>(pso, "ReadXLargeCount");
                    dci.Metrics.WriteOps = GetPropertyValue<ulong>(pso, "WriteOps");
                    dci.Metrics.SkippedWriteOps = GetPropertyValue<ulong>(pso, "SkippedWriteOps");
                    dci.Metrics.UnalignedWriteOps = GetPropertyValue<ulong>(pso, "UnalignedWriteOps");
                    dci.Metrics.OutOfBoundWriteOps = GetPropertyValue<ulong>(pso, "OutOfBoundWriteOps");
                    dci.Metrics.WriteLatencyPerOp = GetPropertyValue<uint>(pso, "WriteLatencyPerOp");
                    dci.Metrics.WriteBlocks = GetPropertyValue<ulong>(pso, "WriteBlocks");
                    dci.Metrics.WriteLatencyPerBlock = GetPropertyValue<uint>(pso, "WriteLatencyPerBlock");
                    dci.Metrics.WriteBytes = GetPropertyValue<ulong>(pso, "WriteBytes");
                    dci.Metrics.WriteLargeCount = GetPropertyValue<uint>(pso, "WriteLargeCount");
                    dci.Metrics.WriteMediumCount = GetPropertyValue<uint>(pso, "WriteMediumCount");
                    dci.Metrics.WriteSmallCount = GetPropertyValue<uint>(pso, "WriteSmallCount");
                    dci.Metrics.WriteXLargeCount = GetPropertyValue<uint>(pso, "WriteXLargeCount");
                    // The PowerShell names and the field names differ here: HitBlocks fills Hits,
                    // and MissBlocks fills Misses.
                    dci.Metrics.Hits = GetPropertyValue<ulong>(pso, "HitBlocks");
                    dci.Metrics.HitOps = GetPropertyValue<ulong>(pso, "HitOps");
                    dci.Metrics.Misses = GetPropertyValue<ulong>(pso, "MissBlocks");
                    dci.Metrics.MissOps = GetPropertyValue<ulong>(pso, "MissOps");
                    dci.Metrics.DiskReadsReplaced = GetPropertyValue<ulong>(pso, "DiskReadsReplaced");
                    dci.Metrics.Insertions = GetPropertyValue<ulong>(pso, "Insertions");
                    dci.Metrics.Invalidates = GetPropertyValue<ulong>(pso, "Invalidates");
                    dci.Metrics.AvgHitLatency = GetPropertyValue<uint>(pso, "AvgHitLatency");
                    dci.Metrics.AvgMissLatency = GetPropertyValue<uint>(pso, "AvgMissLatency");
                    dci.Metrics.Population = GetPropertyValue<ulong>(pso, "Population");
                    dci.Metrics.ChecksumFailures = GetPropertyValue<ulong>(pso, "ChecksumFailures");
                    dci.Metrics.FailedReadOps = GetPropertyValue<ulong>(pso, "FailedReadOps");
                    dci.Metrics.FailedWriteOps = GetPropertyValue<ulong>(pso, "FailedWriteOps");

                    result.DiskCacheInfoList.Add(dci);
                }

                return result;
            }
            catch (Exception e)
            {
                HgHandleException(e);
                // HgHandleException always throws, so this return is never reached; it exists only
                // because the method must return a value.
                return null;
            }

        }

        /// <summary>
        /// Reads cache options from the first object returned by get-faoptions. The loop breaks
        /// after one pass, so later objects are ignored, and an empty collection leaves the options
        /// at their defaults.
        /// </summary>
        public HgGetCacheOptionsResult HgGetCacheOptions()
        {
            try
            {
                HgCheckAuthorization();
                // An empty parameter array runs the command with no arguments.
                Collection<PSObject> ret = HgPowerShell.HgExecutePsCommand("get-faoptions", new KeyValuePair<string, Object>[] { });
                if (ret == null)
                {
                    return null;
                }

                HgGetCacheOptionsResult result = new HgGetCacheOptionsResult();
                result.CacheOptions = new HgCacheOptions();
                foreach (PSObject pso in ret)
                {
                    result.CacheOptions.DefaultDeviceState = (AdminStateEnum)HgConstants.AdminStatesHT[GetPropertyValue<string>(pso, "DefaultDeviceState").ToLower()];
                    result.CacheOptions.DefaultDeviceCacheMode = (CacheModeEnum)HgConstants.CacheModesHT[GetPropertyValue<string>(pso, "DefaultDeviceCacheMode").ToLower()];
                    // MetricsResetInterval comes back as a uint, while HgSetCacheOptions sends it
                    // as text.
                    result.CacheOptions.MetricsResetInterval = GetPropertyValue<uint>(pso, "MetricsResetInterval");
                    result.CacheOptions.EventLogLevel = (EventLogLevelEnum)HgConstants.EventLogLevelsHT[GetPropertyValue<string>(pso, "EventLogLevel").ToLower()];
                    result.CacheOptions.ChecksumEnabled = (AdminStateEnum)HgConstants.AdminStatesHT[GetPropertyValue<string>(pso, "ChecksumEnabled").ToLower()];
                    break;
                }

                return result;
            }
            catch (Exception e)
            {
                HgHandleException(e);
                return null;
            }

        }

        /// <summary>
        /// A null request formats with only Force. Otherwise ReplacementPolicy, BlockSize,
        /// BlocksPerChunk and SizeLimitGb are all passed as given, without the NONE or null
        /// filtering the setters use.
        /// </summary>
        public void HgStartCacheFormat(
            HgStartCacheFormatRequest request)
        {
            try
            {
                HgCheckAuthorization();

                if (request == null)
                {
                    HgPowerShell.HgExecutePsCommand("Format-FACache",
                        new KeyValuePair<string, Object>("Force", null));

                }
                else
                {
                    HgPowerShell.HgExecutePsCommand("Format-FACache", new KeyValuePair<string, Object>("ReplacementPolicy", request.ReplacementPolicy),
                        new KeyValuePair<string, Object>("BlockSize", request.BlockSize),
                        new KeyValuePair<string, Object>("BlocksPerChunk", request.BlocksPerChunk),
                        new KeyValuePair<string, Object>("SizeLimitGb", request.SizeLimitGb),
                        new KeyValuePair<string, Object>("Force", null));
                }
            }
            catch (Exception e)
            {
                HgHandleException(e);
            }
        }

        public void HgStopCacheFormat()
        {
            // not implemetned in PowerShell
        }

        /// <summary>
        /// Combines two get-facache calls: the plain call gives OperationalState and its message,
        /// and the FormatInfo call gives Chunks and FormattedChunks. A caller can derive progress
        /// from the pair; for example, 250 formatted chunks out of 1000 is 25 percent.
        /// </summary>
        public HgGetCacheFormatProgressResult HgGetCacheFormatProgress()
        {
            try
            {
                HgCheckAuthorization();
                Collection<PSObject> ret = HgPowerShell.HgExecutePsCommand("get-facache", new KeyValuePair<string, Object>[] { });
                // Both commands run before the null check, so a failure in either one becomes a
                // fault.
                Collection<PSObject> ret2 = HgPowerShell.HgExecutePsCommand("get-facache", new KeyValuePair<string, Object>("FormatInfo", null));

                if (ret == null)
                {
                    return null;
                }

                HgGetCacheFormatProgressResult result = new HgGetCacheFormatProgressResult();
                // Only the first object of each collection is read; the break stops after it.
                foreach (PSObject pso in ret)
                {
                    result.CacheOperationalState = (OperationalStateEnum)HgConstants.CacheOpStatesHT[GetPropertyValue<string>(pso, "OperationalState").ToLower()];
                    result.CacheOperStateMessage = GetPropertyValue<string>(pso, "OperStateMessage");
                    break;
                }

                foreach (PSObject pso in ret2)
                {
                    result.CacheChunks = GetPropertyValue<ulong>(pso, "Chunks");
                    result.CacheFormattedChunks = GetPropertyValue<ulong>(pso, "FormattedChunks");
                    break;
                }

                return result;
            }
            catch (Exception e)
            {
                HgHandleException(e);
                return null;
            }
        }

        /// <summary>
        /// Looks up the mount text for a disk id. Returns null when the table is missing, the id is
        /// null, or no mounted volume was found on that disk.
        /// </summary>
        private string HgGetMountFromDisk(Hashtable DiskMounts, string disk)
        {
            if (DiskMounts != null && disk != null && DiskMounts.Contains(disk.ToLower()))
            {
                return DiskMounts[disk.ToLower()].ToString();
            }
            return null;
        }

        // Returns a HashTable of {diskid, 'mount points'} for mounted disks. 
        // if not mounted, returns null.
        private Hashtable HgGetMountPointsForDisks()
        {

            // Declared outside the try so the catch can free the buffer that is allocated inside
            // it.
            IntPtr sVolumeDiskExtents = IntPtr.Zero;
            try
            {
                // Keys are "disk" followed by the disk number, and values are the names of the
                // volumes on that disk, separated by commas.
                Hashtable disk_mnt = new Hashtable();
                Boolean bResult = false;
                IntPtr hDevice = IntPtr.Zero;
                uint pOutput1 = 0;

                //Took a chance that niether an element or extent will exceed 512 
                //bytes.  This value could vary drastically.
                uint dwOut1 = 512;

                //Initialize data buffer
                sVolumeDiskExtents = Marshal.AllocHGlobal((int)dwOut1);

                //Get the list of volumes, and their device ids, in all formats available
                //Unfortunately, powershell can't provide what we need so we have to move
                // to WMI land.
                Collection<PSObject> vols = HgPowerShell.HgExecutePsScript("gwmi win32_volume");

                // The one output buffer is reused for every volume. Each volume gets its own
                // handle, which is closed before the next volume is processed.
                foreach (PSObject obj in vols)
                {
                    //get the Volume's Device ID.
                    string deviceid = (string)obj.Properties["DeviceID"].Value;
                    //get the Volume's Name
                    string volname = (string)obj.Properties["Name"].Value;

                    //weed out null volumes
                    if (System.Text.RegularExpressions.Regex.IsMatch(volname,
                        @"^\\\\\?\\Volume.+\\$"))
                    {
                        // Volumes whose Name still has the \\?\Volume...\ form are skipped, so
                        // only volumes with a drive letter or folder mount path reach the table.
                        continue;
                    }

                    //get the device id in desired format
                    deviceid = System.Text.RegularExpressions.Regex.Replace(deviceid, @"\?", @".");
                    // For example, \\?\Volume{x}\ becomes \\.\Volume{x}: the ? becomes a dot and
                    // the trailing backslash is dropped, so the path names the volume device
                    // itself rather than its root directory.
                    deviceid = System.Text.RegularExpressions.Regex.Replace(deviceid, @"\\$", @"");

                    //Open a device handle, using device id, for volume manipulation
                    hDevice = Imported.OpenFile(deviceid);
                    // One volume that cannot be opened ends the whole scan. The exception goes to
                    // the catch, which returns null instead of a partial table.
                    if (hDevice.Equals(IntPtr.Zero))
                    {
                        throw new Exception("Failed to acquire a handle to volume. Error: "
                            + Marshal.GetLastWin32Error().ToString());
                    }

                    //Query volume for extent information
                    bResult = Imported.DeviceIoControl(
                              hDevice,						 //input device handle
                              DevConst.IOCTL_VOLUME_GET_VOLUME_DISK_EXTENTS,//dwIoControlCode
                              IntPtr.Zero,					 //input buffer
                              0,								 //size of above input buffer
                              sVolumeDiskExtents,				 //output buffer data
                              dwOut1,							 //size of output buffer
                              ref pOutput1,					 //size of returned data
                              IntPtr.Zero);					 //null means perform operation synchronously


                    // A failed extent query skips only this volume. Its handle is closed and the
                    // scan goes on with the next volume.
                    if (bResult.Equals(false))
                    {

                        //ERROR_MORE_DATA (Type) coded purposefully.
                        //currently two possibilities for error:
                        //Extent buf not large enough (likely)
                        //Undocumented error 'unrecognized volume mount request' ?!
                        LogUtility.WriteLog("Failed to retrieve extents. Error: "
                                            + Marshal.GetLastWin32Error().ToString());

                        Imported.CloseHandle(hDevice); //closing handle on failure
                        continue;
                    }//end if


                    //ready to process the mounts that made it
                    uint diskcount = (uint)Marshal.PtrToStructure(sVolumeDiskExtents, typeof(uint));
                    //weeded out zero count diskextent arrays
                    for (int idx = 0; idx < diskcount; idx++)
                    {
                        //set pointer to next element
                        IntPtr tmp = new IntPtr(sVolumeDiskExtents.ToInt64() + 8 + 24 * idx);
                        // In the extent buffer, the disk count (4 bytes) is padded to 8, so the
                        // first extent's disk number is read at offset 8. Each extent is 24 bytes
                        // (disk number padded to 8, starting offset, length), so idx 1 is at base + 32.
                        uint disknx = (uint)Marshal.PtrToStructure(tmp, typeof(uint));
                        //function is not thread-safe, if that matters
                        if (disk_mnt.Contains("disk" + disknx))
                        {
                            // A disk holding several volumes collects all their names. For
                            // example, C:\ and then D:\ on disk 0 give "C:\, D:\" under key disk0.
                            disk_mnt["disk" + disknx] = disk_mnt["disk" + disknx] + ", " + volname.ToString();
                        }
                        else
                        {
                            // A volume that spans several disks has one extent per disk, so its
                            // name is added under each of those disk keys.
                            disk_mnt.Add("disk" + disknx.ToString(), volname.ToString());
                        }
                    }

                    //close open handle
                    Imported.CloseHandle(hDevice);
                }//end foreach

                //free the disk ex buf
                Marshal.FreeHGlobal(sVolumeDiskExtents);

                // An empty table is returned when no volume qualifies; null comes only from the
                // catch.
                return disk_mnt;
            }
            catch (Exception e)
            {
                // Any exception in the scan, including the open failure above, is logged here, and
                // the caller then gets null mount data for every device.
                LogUtility.WriteLog("Failed to retrieve mountpoints.  Error: " + e.Message);
                Marshal.FreeHGlobal(sVolumeDiskExtents);
                return null;
            }
        }

        /// <summary>
        /// Logs the exception and converts it into a FaultException&lt;HgFaultException&gt; with an
        /// HgFaultCode. It never returns normally, so any code after it in a catch block does not
        /// run.
        /// </summary>
        private static void HgHandleException(Exception e)
        {
            LogUtility.WriteLog("ERROR: Failed to Invoke command, reason = " + e.Message);
            LogUtility.WriteLog("ERROR: Failed to Invoke command, StackTrace = " + e.StackTrace);
            LogUtility.WriteLog("ERROR: " + e.Data);

            HgFaultException faultException = new HgFaultException();

            // The checks use is, so subclasses match as well; for example, ArgumentNullException
            // takes the ArgumentException branch and becomes FAULT_INVALID_PARAMETER.
            if (e is System.Security.SecurityException)
            {
                faultException.ErrorMsg = e.Message;
                faultException.ErrorCode = HgFaultCode.FAULT_INVALID_AUTHORIZATION;
            }
            else if (e is System.ArgumentException)
            {
                faultException.ErrorMsg = e.Message;
                faultException.ErrorCode = HgFaultCode.FAULT_INVALID_PARAMETER;
            }
            else if (e is System.Management.Automation.RuntimeException)
            {
                // A PowerShell RuntimeException carries an ErrorRecord whose category picks the
                // code. Categories other than the three tested here become FAULT_UNKNOWN, and the
                // message is kept in every case.
                System.Management.Automation.RuntimeException pe =
                    (System.Management.Automation.RuntimeException)e;

                if(pe.ErrorRecord.CategoryInfo.Category == System.Management.Automation.ErrorCategory.ObjectNotFound)
                {
                    faultException.ErrorCode = HgFaultCode.FAULT_DEVICE_NOT_FOUND;
                }
                else if(pe.ErrorRecord.CategoryInfo.Category == System.Management.Automation.ErrorCategory.OperationTimeout)
                {
                    faultException.ErrorCode = HgFaultCode.FAULT_WMI_TIMEOUT;
                }
                else if(pe.ErrorRecord.CategoryInfo.Category == System.Management.Automation.ErrorCategory.InvalidArgument)
                {
                    faultException.ErrorCode = HgFaultCode.FAULT_INVALID_PARAMETER;
                }
                else
                {
                    faultException.ErrorCode = HgFaultCode.FAULT_UNKNOWN;
                }

                faultException.ErrorMsg = pe.Message;
            }
            else
            {
                faultException.ErrorCode = HgFaultCode.FAULT_UNKNOWN;
                faultException.ErrorMsg = e.Message;
            }

            // FaultException<T> lets WCF send the code and message to the client as a typed fault
            // rather than a generic service error.
            throw new FaultException<HgFaultException>(faultException);
        }

        /// <summary>
        /// Reads a PSObject property by name and casts it to T. A missing property, a null PSObject
        /// or a value of a different boxed type is logged and gives default(T), which is null for
        /// string and 0 for uint or ulong.
        /// </summary>
        private static T GetPropertyValue<T>(PSObject PSObject, string Property)
        {
            try
            {
                // A missing property yields a null member here, so reading Value throws and
                // control goes to the catch. The cast unboxes, so an int read as ulong throws
                // instead of converting.
                return (T)PSObject.Properties[Property].Value;
            }
            catch (Exception e)
            {
                // Both branches log the same error. The non-null branch also names the underlying
                // object, so a missing property can be traced to the output that lacked it.
                if (PSObject != null)
                {
                    LogUtility.WriteLog("ERROR:" + String.Format("Command Failed, {0} \n Stack Trace : \n{1}", e.Message, e.StackTrace));
                    LogUtility.WriteLog("WARNING: The " + Property + " not found in " + PSObject.ImmediateBaseObject.ToString());
                }
                else
                {
                    LogUtility.WriteLog("ERROR:" + String.Format("Command Failed, {0} \n Stack Trace : \n{1}", e.Message, e.StackTrace));
                    LogUtility.WriteLog("WARNING: The " + Property + " not found ");
                }

                return default(T);
            }
        }
    }

    /// <summary>
    /// Message body for HgSetCacheOptions. The contract name and namespace fix how it appears on
    /// the wire, so changing them breaks clients that already use them.
    /// </summary>
    [DataContract(Name = "HgSetCacheOptionsRequest", Namespace = "http://www.GaldaLor.com/HgService/HgSetCacheOptionsRequest/v_1.0")]
    public class HgSetCacheOptionsRequest
    {
        /// <summary>
        /// Serialized under the element name HgCacheOptions rather than the field name.
        /// HgSetCacheOptions reads each option from it and skips those left at NONE or null.
        /// </summary>
        [DataMember(Name = "HgCacheOptions")]
        public HgCacheOptions CacheOptions;
    }
}
