/*
 * Reads cache-wide option settings from a management object into fields. Boolean options and coded
 * options are turned into display text through lookup tables in HgUtility. Numeric options stay
 * nullable, so a setting that comes back without a value stays null instead of becoming zero. Some
 * text fields require their source value, while others tolerate its absence.
 */
using System;
using System.Management;

namespace flashaccel
{
    /// <summary>
    /// With no access modifier, the class is internal and visible only inside its own assembly.
    /// </summary>
    class HgGlobalOptions
    {
        public string DefaultDeviceState;
        public string DefaultDeviceCacheMode;
        public string EventLogLevel;
        public string ChecksumEnabled;

        public Nullable<uint> MetricsResetInterval;
        public Nullable<uint> GenIdInterval;

        public Nullable<uint> IoTimeout;
        public Nullable<uint> IoRetryInterval;
        public Nullable<uint> IoRetryCount;

        public Nullable<uint> MinReadSize;
        public Nullable<uint> MaxReadSize;
        public Nullable<uint> MinWriteSize;
        public Nullable<uint> MaxWriteSize;

        public Nullable<uint> WriteQLimit;

        public Nullable<uint> BlockUsageThreshold;

        public Nullable<uint> ChunkMinBlockThreshold;
        public Nullable<uint> ChunkMaxBlockThreshold;

        public HgGlobalOptions(ManagementObject HG_GLOBAL_OPTIONS)
        {
            // Both boolean options are turned into 0 or 1 by Convert.ToByte and looked up in
            // AdminStates. Because .Value is used directly, a missing DefaultDeviceState or
            // ChecksumEnabled throws InvalidOperationException.
            DefaultDeviceState = HgUtility.AdminStates[Convert.ToByte(
                HgUtility.GetPropertyValue<bool?>(HG_GLOBAL_OPTIONS, "DefaultDeviceState").Value)];
            DefaultDeviceCacheMode = HgUtility.GetPropertyValue<byte?>(HG_GLOBAL_OPTIONS, "DefaultDeviceCacheMode").HasValue ?
                HgUtility.CacheModes[HgUtility.GetPropertyValue<byte?>(HG_GLOBAL_OPTIONS, "DefaultDeviceCacheMode").Value] : null;
            ChecksumEnabled = HgUtility.AdminStates[Convert.ToByte(
                HgUtility.GetPropertyValue<bool?>(HG_GLOBAL_OPTIONS, "ChecksumEnabled").Value)];
            // EventLogLevel is read as a nullable 32-bit value. It is null when absent; otherwise
            // the property is read again and used as the key into EventLogLevels.
            EventLogLevel = HgUtility.GetPropertyValue<Nullable<UInt32>>(HG_GLOBAL_OPTIONS, "EventLogLevel").HasValue ?
                HgUtility.EventLogLevels[HgUtility.GetPropertyValue<Nullable<UInt32>>(HG_GLOBAL_OPTIONS, "EventLogLevel").Value] : null;

            // The remaining options are copied as nullable values with no range checks. That
            // includes the read and write size limits, so a minimum larger than its maximum is
            // stored as given.
            MetricsResetInterval = HgUtility.GetPropertyValue<Nullable<UInt32>>(HG_GLOBAL_OPTIONS, "MetricsResetInterval");
            GenIdInterval = HgUtility.GetPropertyValue<Nullable<UInt32>>(HG_GLOBAL_OPTIONS, "GenIdInterval");

            IoTimeout = HgUtility.GetPropertyValue<Nullable<UInt32>>(HG_GLOBAL_OPTIONS, "IoTimeout");
            IoRetryInterval = HgUtility.GetPropertyValue<Nullable<UInt32>>(HG_GLOBAL_OPTIONS, "IoRetryInterval");
            IoRetryCount = HgUtility.GetPropertyValue<Nullable<UInt32>>(HG_GLOBAL_OPTIONS, "IoRetryCount");
            MinReadSize = HgUtility.GetPropertyValue<Nullable<UInt32>>(HG_GLOBAL_OPTIONS, "MinReadSize");
            MaxReadSize = HgUtility.GetPropertyValue<Nullable<UInt32>>(HG_GLOBAL_OPTIONS, "MaxReadSize");
            MinWriteSize = HgUtility.GetPropertyValue<Nullable<UInt32>>(HG_GLOBAL_OPTIONS, "MinWriteSize");
            MaxWriteSize = HgUtility.GetPropertyValue<Nullable<UInt32>>(HG_GLOBAL_OPTIONS, "MaxWriteSize");

            WriteQLimit = HgUtility.GetPropertyValue<Nullable<UInt32>>(HG_GLOBAL_OPTIONS, "WriteQLimit");

            BlockUsageThreshold = HgUtility.GetPropertyValue<Nullable<UInt32>>(HG_GLOBAL_OPTIONS, "BlockUsageThreshold");

            ChunkMinBlockThreshold = HgUtility.GetPropertyValue<Nullable<UInt32>>(HG_GLOBAL_OPTIONS, "ChunkMinBlockThreshold");
            ChunkMaxBlockThreshold = HgUtility.GetPropertyValue<Nullable<UInt32>>(HG_GLOBAL_OPTIONS, "ChunkMaxBlockThreshold");
        }
    }
}
