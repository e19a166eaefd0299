/*
 * Reads the cache-wide performance counters from a management object describing global cache
 * state, so they can be held as plain fields. The constructor pulls one embedded object named
 * CacheMetrics out of that argument and copies each counter from it by property name. The result
 * is a snapshot taken once at construction; later changes to the source object are not reflected.
 */
using System;
using System.Management;

namespace flashaccel
{
    public class HgCacheMetrics
    {
        /// <summary>
        /// Latencies, queue depths and the scan time are 32-bit, while read, overwrite, skip, flush
        /// and failure counts are 64-bit; each read in the constructor asks GetPropertyValue for
        /// the same type as the field it fills.
        /// </summary>
        public uint HitLatencyAvg;
        public uint HitLatencyMin;
        public uint  HitLatencyMax;
        public UInt64 ChunkReadCount;
        public UInt64 ChunkOverwriteCount;
        public UInt64 ChunkSkipCount;
        public uint FullFlushLatencyAvg;
        public uint FullFlushLatencyMin;
        public uint FullFlushLatencyMax;
        public UInt64 FullFlushCount;
        public uint PartialFlushLatencyAvg;
        public uint PartialFlushLatencyMin;
        public uint PartialFlushLatencyMax;
        public UInt64 PartialFlushCount;
        public UInt64 FailedCacheReadOps;
        public UInt64 FailedFullFlushes;
        public UInt64 FailedPartialFlushes;
        public uint WriteQDepth;
        public uint WriteQDepthAvg;
        public uint WriteQDepthMax;
        public uint LogScanSecs;

        /// <summary>
        /// Every counter comes from the nested CacheMetrics object rather than from HG_GLOBAL_INFO
        /// itself, so the property names used below must match the names on that nested object.
        /// </summary>
        public HgCacheMetrics(ManagementObject HG_GLOBAL_INFO)
        {
            ManagementBaseObject cacheMetrics = HgUtility.GetPropertyValue<ManagementBaseObject>(HG_GLOBAL_INFO, "CacheMetrics");
            HitLatencyAvg = HgUtility.GetPropertyValue<uint>(cacheMetrics, "HitLatencyAvg");
            HitLatencyMin = HgUtility.GetPropertyValue<uint>(cacheMetrics, "HitLatencyMin");
            HitLatencyMax = HgUtility.GetPropertyValue<uint>(cacheMetrics, "HitLatencyMax");
            ChunkReadCount = HgUtility.GetPropertyValue<UInt64>(cacheMetrics, "ChunkReadCount");
            ChunkOverwriteCount = HgUtility.GetPropertyValue<UInt64>(cacheMetrics, "ChunkOverwriteCount");
            ChunkSkipCount = HgUtility.GetPropertyValue<UInt64>(cacheMetrics, "ChunkSkipCount");
            FullFlushLatencyAvg = HgUtility.GetPropertyValue<uint>(cacheMetrics, "FullFlushLatencyAvg");
            FullFlushLatencyMin = HgUtility.GetPropertyValue<uint>(cacheMetrics, "FullFlushLatencyMin");
            FullFlushLatencyMax = HgUtility.GetPropertyValue<uint>(cacheMetrics, "FullFlushLatencyMax");
            FullFlushCount = HgUtility.GetPropertyValue<UInt64>(cacheMetrics, "FullFlushCount");
            PartialFlushLatencyAvg = HgUtility.GetPropertyValue<uint>(cacheMetrics, "PartialFlushLatencyAvg");
            PartialFlushLatencyMin = HgUtility.GetPropertyValue<uint>(cacheMetrics, "PartialFlushLatencyMin");
            PartialFlushLatencyMax = HgUtility.GetPropertyValue<uint>(cacheMetrics, "PartialFlushLatencyMax");
            PartialFlushCount = HgUtility.GetPropertyValue<UInt64>(cacheMetrics, "PartialFlushCount");
            FailedCacheReadOps = HgUtility.GetPropertyValue<UInt64>(cacheMetrics, "FailedCacheReadOps");
            FailedFullFlushes = HgUtility.GetPropertyValue<UInt64>(cacheMetrics, "FailedFullFlushes");
            FailedPartialFlushes = HgUtility.GetPropertyValue<UInt64>(cacheMetrics, "FailedPartialFlushes");
            WriteQDepth = HgUtility.GetPropertyValue<uint>(cacheMetrics, "WriteQDepth");
            WriteQDepthAvg = HgUtility.GetPropertyValue<uint>(cacheMetrics, "WriteQDepthAvg");
            WriteQDepthMax = HgUtility.GetPropertyValue<uint>(cacheMetrics, "WriteQDepthMax");
            LogScanSecs = HgUtility.GetPropertyValue<uint>(cacheMetrics, "LogScanSecs");
        }
    }
}
