/*
 * Turns per-disk management objects into flat records for display or reporting. HgDeviceInfo
 * copies identity, SCSI address, geometry and state, mapping raw state codes to text through
 * lookup tables in HgUtility. HgDevicePerfMetrics copies the per-disk read, write and hit/miss
 * counters from an embedded PerfMetrics object. It can also start as an all-zero total for every
 * cache-enabled disk and grow through accumulate, which sums counts and recomputes averages and
 * percentages from the sums. HgDeviceDetailedInfo builds the performance record first and then
 * adds the identity and state fields, so one object carries both.
 */
using System;
using System.Management;

namespace flashaccel
{
    /// <summary>
    /// Holds the identity and state of one disk, with state codes already turned into text.
    /// </summary>
    public class HgDeviceInfo
    {
        public string Disk;
        public string SerialNumber;
        public string VendorId;
        public string ProductId;
        public string ProductRevision;
        public string NaaId;
        public string AdminState;
        public string OperationalState;
        public string OperStateMessage;

        public string CacheMode;
        public string PerfState;

        public string SCSIAddress;
        public UInt32? SectorSize;
        public UInt64? Sectors;

        public UInt64? LastGenId;

        /// <summary>
        /// The disk name is supplied by the caller and stored as given; everything else is read
        /// from HG_DEVICE_INFO or from its embedded ScsiData and States objects.
        /// </summary>
        public HgDeviceInfo(ManagementObject HG_DEVICE_INFO, string disk)
        {
            Disk = disk;
            // The serial number is stored wrapped in double quotes, so a value such as AB12
            // becomes "AB12"; HgDevicePerfMetrics and HgDeviceDetailedInfo store it without the
            // quotes.
            SerialNumber = '\"' + HgUtility.GetPropertyValue<string>(HG_DEVICE_INFO, "SerialNumber") + '\"';
            VendorId = HgUtility.GetPropertyValue<string>(HG_DEVICE_INFO, "VendorId");
            ProductId = HgUtility.GetPropertyValue<string>(HG_DEVICE_INFO, "ProductId");
            ProductRevision = HgUtility.GetPropertyValue<string>(HG_DEVICE_INFO, "ProductRevision");
            NaaId = HgUtility.HexStreamToString(HgUtility.GetPropertyValue<byte[]>(HG_DEVICE_INFO, "NaaId"), 16);

            ManagementBaseObject scsiData = HgUtility.GetPropertyValue<ManagementBaseObject>(HG_DEVICE_INFO, "ScsiData");
            ManagementBaseObject states = HgUtility.GetPropertyValue<ManagementBaseObject>(HG_DEVICE_INFO, "States");

            // Port, bus, target and LUN are each written as two uppercase hex digits and joined,
            // so port 1, bus 0, target 3 and LUN 0 give "01000300". Each .Value throws
            // InvalidOperationException if the nullable read comes back without a value.
            SCSIAddress = HgUtility.GetPropertyValue<byte?>(scsiData, "Port").Value.ToString("X2")
                + HgUtility.GetPropertyValue<byte?>(scsiData, "Bus").Value.ToString("X2")
                + HgUtility.GetPropertyValue<byte?>(scsiData, "Target").Value.ToString("X2")
                + HgUtility.GetPropertyValue<byte?>(scsiData, "Lun").Value.ToString("X2");
            // The sector count is taken from the LogicalBlockAddress property of ScsiData.
            Sectors = HgUtility.GetPropertyValue<UInt64?>(scsiData, "LogicalBlockAddress");
            SectorSize = HgUtility.GetPropertyValue<UInt32?>(scsiData, "SectorSize");

            // Convert.ToByte turns the boolean into 0 for false or 1 for true, and that number
            // indexes AdminStates. A missing AdminState makes .Value throw.
            AdminState = HgUtility.AdminStates[Convert.ToByte(HgUtility.GetPropertyValue<bool?>(states, "AdminState").Value)];
            // Unlike AdminState, a missing OperationalState is allowed and leaves the field null.
            // When a value is present, the property is read a second time to index
            // OperationalStates.
            OperationalState = HgUtility.GetPropertyValue<byte?>(states, "OperationalState").HasValue ?
                    HgUtility.OperationalStates[HgUtility.GetPropertyValue<byte?>(states, "OperationalState").Value] : null;
            OperStateMessage = HgUtility.GetPropertyValue<string>(states, "OperStateMessage");
            // Follows the same pattern as OperationalState: null when absent, otherwise the byte
            // indexes CacheModes.
            CacheMode = HgUtility.GetPropertyValue<byte?>(states, "CacheMode").HasValue ?
                    HgUtility.CacheModes[HgUtility.GetPropertyValue<byte?>(states, "CacheMode").Value] : null;
            // PerfState reuses the AdminStates table, but reads PerfEnabled from the top-level
            // object rather than from States.
            PerfState = HgUtility.AdminStates[Convert.ToByte(HgUtility.GetPropertyValue<bool?>(HG_DEVICE_INFO, "PerfEnabled").Value)];

            LastGenId = HgUtility.GetPropertyValue<UInt64?>(HG_DEVICE_INFO, "LastGenId");
        } // HgDeviceInfo
    } //HgDeviceInfo

    /// <summary>
    /// Per-disk I/O and cache counters. It also serves as a running total across disks through the
    /// second constructor and accumulate.
    /// </summary>
    public class HgDevicePerfMetrics
    {
        public string Disk;
        public string SerialNumber;
        public string NaaId;

        //Hg Read Metrics
        public UInt64 ReadOps;
        public UInt64 SkippedReadOps;
        public UInt64 UnalignedReadOps;
        public UInt64 OutOfBoundReadOps;
        public uint ReadLatencyPerOp;
        public UInt64 ReadBlocks;
        public uint ReadLatencyPerBlock;
        public UInt64 ReadBytes;
        public uint ReadSmallCount;
        public uint ReadMediumCount;
        public uint ReadLargeCount;
        public uint ReadXLargeCount;

        //Hg Write Metrics
        public UInt64 WriteOps;
        public UInt64 SkippedWriteOps;
        public UInt64 UnalignedWriteOps;
        public UInt64 OutOfboundWriteOps;
        public uint WriteLatencyPerOp;
        public UInt64 WriteBlocks;
        public uint WriteLatencyPerBlock;
        public UInt64 WriteBytes;
        public uint WriteSmallCount;
        public uint WriteMediumCount;
        public uint WriteLargeCount;
        public uint WriteXLargeCount;

        //Hg Reporting Metrics
        public UInt64 HitBlocks;
        public UInt64 HitOps;
        public UInt64 MissBlocks;
        public UInt64 MissOps;
        public UInt64 DiskReadsReplaced;
        public UInt64 Insertions;
        public UInt64 Invalidates;
        public uint AvgHitLatency;
        public uint AvgMissLatency;
        public UInt64 Population;
        public UInt64 ChecksumFailures;
        public UInt64 FailedReadOps;
        public UInt64 FailedWriteOps;

        // Calculated values
        public UInt64 BlockHitRate;
        public UInt64 OpHitRate;
        public UInt64 PercentReadOps;

        /// <summary>
        /// Reads identity from HG_DEVICE_INFO itself and all counters from its embedded PerfMetrics
        /// object. The size buckets come from the ReadCounts and WriteCounts objects nested inside
        /// PerfMetrics.
        /// </summary>
        public HgDevicePerfMetrics(ManagementObject HG_DEVICE_INFO, string disk)
        {
            Disk = disk;
            // The serial number is stored without surrounding quotes, unlike HgDeviceInfo.
            SerialNumber = HgUtility.GetPropertyValue<string>(HG_DEVICE_INFO, "SerialNumber");
            NaaId = HgUtility.HexStreamToString(HgUtility.GetPropertyValue<byte[]>(HG_DEVICE_INFO, "NaaId"), 16);

            ManagementBaseObject perfMetrics = HgUtility.GetPropertyValue<ManagementBaseObject>(HG_DEVICE_INFO, "PerfMetrics");
            ReadOps = HgUtility.GetPropertyValue<UInt64>(perfMetrics, "ReadOps");
            ReadLatencyPerOp = HgUtility.GetPropertyValue<uint>(perfMetrics, "ReadLatencyPerOp");
            ReadBlocks = HgUtility.GetPropertyValue<UInt64>(perfMetrics, "ReadBlocks");
            ReadLatencyPerBlock = HgUtility.GetPropertyValue<uint>(perfMetrics, "ReadLatencyPerBlock");
            SkippedReadOps = HgUtility.GetPropertyValue<UInt64>(perfMetrics, "SkippedReadOps");
            UnalignedReadOps = HgUtility.GetPropertyValue<UInt64>(perfMetrics, "UnalignedReadOps");
            OutOfBoundReadOps = HgUtility.GetPropertyValue<UInt64>(perfMetrics, "OutOfBoundReadOps");
            ReadBytes = HgUtility.GetPropertyValue<UInt64>(perfMetrics, "ReadBytes");
            ManagementBaseObject readCounts = HgUtility.GetPropertyValue<ManagementBaseObject>(perfMetrics, "ReadCounts");
            ReadSmallCount = HgUtility.GetPropertyValue<uint>(readCounts, "SmallCount");
            ReadMediumCount = HgUtility.GetPropertyValue<uint>(readCounts, "MediumCount");
            ReadLargeCount = HgUtility.GetPropertyValue<uint>(readCounts, "LargeCount");
            ReadXLargeCount = HgUtility.GetPropertyValue<uint>(readCounts, "XLargeCount");

            WriteOps = HgUtility.GetPropertyValue<UInt64>(perfMetrics, "WriteOps");
            WriteLatencyPerOp = HgUtility.GetPropertyValue<uint>(perfMetrics, "WriteLatencyPerOp");
            WriteBlocks = HgUtility.GetPropertyValue<UInt64>(perfMetrics, "WriteBlocks");
            WriteLatencyPerBlock = HgUtility.GetPropertyValue<uint>(perfMetrics, "WriteLatencyPerBlock");
            SkippedWriteOps = HgUtility.GetPropertyValue<UInt64>(perfMetrics, "SkippedWriteOps");
            UnalignedWriteOps = HgUtility.GetPropertyValue<UInt64>(perfMetrics, "UnalignedWriteOps");
            // The field is spelled OutOfboundWriteOps, but the property read is
            // OutOfBoundWriteOps; renaming either side changes what is stored.
            OutOfboundWriteOps = HgUtility.GetPropertyValue<UInt64>(perfMetrics, "OutOfBoundWriteOps");
            WriteBytes = HgUtility.GetPropertyValue<UInt64>(perfMetrics, "WriteBytes");
            ManagementBaseObject writeCounts = HgUtility.GetPropertyValue<ManagementBaseObject>(perfMetrics, "WriteCounts");
            WriteSmallCount = HgUtility.GetPropertyValue<uint>(writeCounts, "SmallCount");
            WriteMediumCount = HgUtility.GetPropertyValue<uint>(writeCounts, "MediumCount");
            WriteLargeCount = HgUtility.GetPropertyValue<uint>(writeCounts, "LargeCount");
            WriteXLargeCount = HgUtility.GetPropertyValue<uint>(writeCounts, "XLargeCount");

            HitBlocks = HgUtility.GetPropertyValue<UInt64>(perfMetrics, "HitBlocks");
            HitOps = HgUtility.GetPropertyValue<UInt64>(perfMetrics, "HitOps");
            MissBlocks = HgUtility.GetPropertyValue<UInt64>(perfMetrics, "MissBlocks");
            MissOps = HgUtility.GetPropertyValue<UInt64>(perfMetrics, "MissOps");
            DiskReadsReplaced = HgUtility.GetPropertyValue<UInt64>(perfMetrics, "DiskReadsReplaced");
            Insertions = HgUtility.GetPropertyValue<UInt64>(perfMetrics, "Insertions");
            Invalidates = HgUtility.GetPropertyValue<UInt64>(perfMetrics, "Invalidates");
            AvgHitLatency = HgUtility.GetPropertyValue<uint>(perfMetrics, "AvgHitLatency");
            AvgMissLatency = HgUtility.GetPropertyValue<uint>(perfMetrics, "AvgMissLatency");
            Population = HgUtility.GetPropertyValue<UInt64>(perfMetrics, "Population");
            ChecksumFailures = HgUtility.GetPropertyValue<UInt64>(perfMetrics, "ChecksumFailures");
            FailedReadOps = HgUtility.GetPropertyValue<UInt64>(perfMetrics, "FailedReadOps");
            FailedWriteOps = HgUtility.GetPropertyValue<UInt64>(perfMetrics, "FailedWriteOps");
            BlockHitRate = HgUtility.GetPropertyValue<UInt64>(perfMetrics, "BlockHitRate");
            OpHitRate = HgUtility.GetPropertyValue<UInt64>(perfMetrics, "OpHitRate");
            PercentReadOps = HgUtility.GetPropertyValue<UInt64>(perfMetrics, "PercentReadOps");
        } // HgDevicePerfMetrics

        /// <summary>
        /// Starts an aggregate labelled for all cache-enabled disks. Every numeric field keeps its
        /// default of zero, so the first accumulate call just takes over the other object's values.
        /// </summary>
        public HgDevicePerfMetrics(ManagementObject HG_GLOBAL_INFO)
        {
            Disk = "ALL CACHE-ENABLED DISKS";
            SerialNumber = "Multiple Disks";
            NaaId = "Multiple Disks";
        } // HgDevicePerfMetrics

        /// <summary>
        /// Adds another disk's metrics into this one. Plain counts are summed. Each average is
        /// rebuilt by weighting both sides' averages by their operation counts, so the combined
        /// figure reflects the pooled operations rather than a simple mean of two averages.
        /// </summary>
        public void accumulate(HgDevicePerfMetrics x)
        {
            // The weighted total must use the op counts from before they are added together. With
            // 10 ops at 4 and 30 ops at 8, rw is 40 + 240 = 280.
            UInt64 rw = this.ReadOps * this.ReadLatencyPerOp + x.ReadOps * x.ReadLatencyPerOp;
            this.ReadOps += x.ReadOps;
            if (this.ReadOps > 0)
            {
                // Continuing the example, 280 / 40 ops gives 7. If the combined count is zero, the
                // previous average is left as it was.
                this.ReadLatencyPerOp = (uint)(rw / this.ReadOps);
            }
            this.ReadBlocks += x.ReadBlocks;
            if (this.ReadBlocks > 0)
            {
                // The per-block latency divides the same op-weighted total, rw, by the combined
                // block count. It is only updated when that count is non-zero.
                this.ReadLatencyPerBlock = (uint)(rw / this.ReadBlocks);
            }
            this.SkippedReadOps += x.SkippedReadOps;
            this.UnalignedReadOps += x.UnalignedReadOps;
            this.OutOfBoundReadOps += x.OutOfBoundReadOps;
            this.ReadBytes += x.ReadBytes;
            this.ReadSmallCount += x.ReadSmallCount;
            this.ReadMediumCount += x.ReadMediumCount;
            this.ReadLargeCount += x.ReadLargeCount;
            this.ReadXLargeCount += x.ReadXLargeCount;

            // Writes follow the read steps exactly: the weighted total is taken before WriteOps
            // grows, and each average is recomputed only when its divisor is non-zero.
            UInt64 ww = this.WriteOps * this.WriteLatencyPerOp + x.WriteOps * x.WriteLatencyPerOp;
            this.WriteOps += x.WriteOps;
            if (this.WriteOps > 0)
            {
                this.WriteLatencyPerOp = (uint)(ww / this.WriteOps);
            }
            this.WriteBlocks += x.WriteBlocks;
            if (this.WriteBlocks > 0)
            {
                this.WriteLatencyPerBlock = (uint)(ww / this.WriteBlocks);
            }
            this.SkippedWriteOps += x.SkippedWriteOps;
            this.UnalignedWriteOps += x.UnalignedWriteOps;
            this.OutOfboundWriteOps += x.OutOfboundWriteOps;
            this.WriteBytes += x.WriteBytes;
            this.WriteSmallCount += x.WriteSmallCount;
            this.WriteMediumCount += x.WriteMediumCount;
            this.WriteLargeCount += x.WriteLargeCount;
            this.WriteXLargeCount += x.WriteXLargeCount;

            // Both latency totals are computed before HitOps and MissOps are increased a few lines
            // below. Moving them after the additions would weight the averages with the wrong
            // counts.
            UInt64 hitLat = this.HitOps * this.AvgHitLatency + x.HitOps * x.AvgHitLatency;
            UInt64 missLat = this.MissOps * this.AvgMissLatency + x.MissOps * x.AvgMissLatency;
            this.HitBlocks += x.HitBlocks;
            this.HitOps += x.HitOps;
            this.MissBlocks += x.MissBlocks;
            this.MissOps += x.MissOps;
            this.DiskReadsReplaced += x.DiskReadsReplaced;
            this.Insertions += x.Insertions;
            this.Invalidates += x.Invalidates;
            // Population is summed like the other counters, so the aggregate shows the total
            // across all disks added.
            this.Population += x.Population;
            this.ChecksumFailures += x.ChecksumFailures;
            this.FailedReadOps += x.FailedReadOps;
            this.FailedWriteOps += x.FailedWriteOps;
            // Each average is recomputed only after its counts have been summed, and only when the
            // combined count is non-zero.
            if (this.HitOps > 0)
            {
                this.AvgHitLatency = (uint)(hitLat / this.HitOps);
            }
            if (this.MissOps > 0)
            {
                this.AvgMissLatency = (uint)(missLat / this.MissOps);
            }

            // All three percentages are recomputed from the summed totals. Each is left unchanged
            // when its denominator is zero, for example when no disk has done any I/O.
            UInt64 totalBlocks = this.HitBlocks + this.MissBlocks;
            UInt64 totalHitsAndMisses = this.HitOps + this.MissOps;
            UInt64 totalIos = this.ReadOps + this.WriteOps;
            if (totalBlocks > 0)
            {
                // Rounded to the nearest percent: 2 hits out of 3 gives 67.
                this.BlockHitRate = (UInt64)Math.Floor(0.5 + 100.0 * this.HitBlocks / totalBlocks);
            }
            if (totalHitsAndMisses > 0)
            {
                // Adding 0.5 before Math.Floor rounds halves up: 1 hit against 7 misses is 12.5,
                // which becomes 13.
                this.OpHitRate = (UInt64)Math.Floor(0.5 + 100.0 * this.HitOps / totalHitsAndMisses);
            }
            if (totalIos > 0)
            {
                // With 3 reads and 5 writes, 37.5 rounds up to 38.
                this.PercentReadOps = (UInt64)Math.Floor(0.5 + 100.0 * this.ReadOps / totalIos);
            }
        }
    } //HgDevicePerfMetrics

    /// <summary>
    /// Combines the performance counters inherited from the base class with the identity and state
    /// fields of HgDeviceInfo.
    /// </summary>
    public class HgDeviceDetailedInfo : HgDevicePerfMetrics
    {
        /// <summary>
        /// These fields share names with base-class fields, so Disk, SerialNumber and NaaId here
        /// hide the base ones. Code that holds this object through an HgDevicePerfMetrics reference
        /// sees the base class's copies, which the base constructor fills.
        /// </summary>
        public string Disk;
        public string SerialNumber;
        public string VendorId;
        public string ProductId;
        public string ProductRevision;
        public string NaaId;
        public string AdminState;
        public string OperationalState;
        public string OperStateMessage;

        public string CacheMode;
        public string PerfState;

        public string SCSIAddress;
        public UInt32? SectorSize;
        public UInt64? Sectors;

        public UInt64? LastGenId;

        /// <summary>
        /// The base constructor runs first and fills all counters from PerfMetrics. The body then
        /// reads identity, SCSI address, geometry and state in the same way as HgDeviceInfo.
        /// </summary>
        public HgDeviceDetailedInfo(ManagementObject HG_DEVICE_INFO, string disk)
            :base (HG_DEVICE_INFO, disk)
        {
            Disk = disk;
            // The serial number is kept unquoted, as in the base class, rather than wrapped as
            // HgDeviceInfo does.
            SerialNumber = HgUtility.GetPropertyValue<string>(HG_DEVICE_INFO, "SerialNumber");
            VendorId = HgUtility.GetPropertyValue<string>(HG_DEVICE_INFO, "VendorId");
            ProductId = HgUtility.GetPropertyValue<string>(HG_DEVICE_INFO, "ProductId");
            ProductRevision = HgUtility.GetPropertyValue<string>(HG_DEVICE_INFO, "ProductRevision");
            NaaId = HgUtility.HexStreamToString(HgUtility.GetPropertyValue<byte[]>(HG_DEVICE_INFO, "NaaId"), 16);

            ManagementBaseObject scsiData = HgUtility.GetPropertyValue<ManagementBaseObject>(HG_DEVICE_INFO, "ScsiData");
            ManagementBaseObject states = HgUtility.GetPropertyValue<ManagementBaseObject>(HG_DEVICE_INFO, "States");

            SCSIAddress = HgUtility.GetPropertyValue<byte?>(scsiData, "Port").Value.ToString("X2")
                + HgUtility.GetPropertyValue<byte?>(scsiData, "Bus").Value.ToString("X2")
                + HgUtility.GetPropertyValue<byte?>(scsiData, "Target").Value.ToString("X2")
                + HgUtility.GetPropertyValue<byte?>(scsiData, "Lun").Value.ToString("X2");
            Sectors = HgUtility.GetPropertyValue<UInt64?>(scsiData, "LogicalBlockAddress");
            SectorSize = HgUtility.GetPropertyValue<UInt32?>(scsiData, "SectorSize");

            // As in HgDeviceInfo, a missing AdminState or PerfEnabled makes .Value throw, while a
            // missing operational state or cache mode leaves the field null.
            AdminState = HgUtility.AdminStates[Convert.ToByte(HgUtility.GetPropertyValue<bool?>(states, "AdminState").Value)];
            OperationalState = HgUtility.GetPropertyValue<byte?>(states, "OperationalState").HasValue ?
                    HgUtility.OperationalStates[HgUtility.GetPropertyValue<byte?>(states, "OperationalState").Value] : null;
            OperStateMessage = HgUtility.GetPropertyValue<string>(states, "OperStateMessage");
            CacheMode = HgUtility.GetPropertyValue<byte?>(states, "CacheMode").HasValue ? 
                    HgUtility.CacheModes[HgUtility.GetPropertyValue<byte?>(states, "CacheMode").Value] : null;
            PerfState = HgUtility.AdminStates[Convert.ToByte(HgUtility.GetPropertyValue<bool?>(HG_DEVICE_INFO, "PerfEnabled").Value)];

            LastGenId = HgUtility.GetPropertyValue<UInt64?>(HG_DEVICE_INFO, "LastGenId");
        } // HgDeviceDetailedInfo
    } //HgDeviceDetailedInfo

    
}
