/*
 * Copies the cache's format parameters, such as block size, chunk counts, usable blocks and device
 * limit, from the global info management object into fields. It makes one read per property and
 * does no conversion or validation.
 */
using System;
using System.Management;

namespace flashaccel
{
    public class HgFormatInfo
    {
        public UInt64 ReplacementPolicy;
        public uint BlockSize;
        public uint BlocksPerChunk;
        public UInt64 Chunks;
        public UInt64 FormattedChunks;
        public UInt64 UsableBlocks;
        public uint MaxDevices;

        /// <summary>
        /// Every value is read straight from HG_GLOBAL_INFO, unlike HgCacheMetrics, which reads
        /// from a nested object.
        /// </summary>
        public HgFormatInfo(ManagementObject HG_GLOBAL_INFO)
        {
            ReplacementPolicy = HgUtility.GetPropertyValue<UInt64>(HG_GLOBAL_INFO, "ReplacementPolicy");
            BlockSize = HgUtility.GetPropertyValue<uint>(HG_GLOBAL_INFO, "BlockSize");
            BlocksPerChunk = HgUtility.GetPropertyValue<uint>(HG_GLOBAL_INFO, "BlocksPerChunk");
            Chunks = HgUtility.GetPropertyValue<UInt64>(HG_GLOBAL_INFO, "Chunks");
            FormattedChunks = HgUtility.GetPropertyValue<UInt64>(HG_GLOBAL_INFO, "FormattedChunks");
            UsableBlocks = HgUtility.GetPropertyValue<UInt64>(HG_GLOBAL_INFO, "UsableBlocks");
            MaxDevices = HgUtility.GetPropertyValue<uint>(HG_GLOBAL_INFO, "MaxDevices");
        } // HgFormatInfo
    } //HgFormatInfo
}
