using System;
using System.Linq;
using System.Management.Automation;
using System.Xml.Linq;
using Xunit;

namespace flashaccel.Tests
{
    /// <summary>
    /// One test a cmdlet, as a user runs it, then the rules and error paths the cmdlets rest on.
    /// </summary>
    public class CmdletTests : IDisposable
    {
        private readonly FlashAccelModule fa = new FlashAccelModule();

        public void Dispose()
        {
            fa.Dispose();
        }

        [Fact]
        public void GetFACacheDetailedWritesCacheInfoFormatInfoAndMetricsInOrder()
        {
            PSObject[] detailed = fa.Run("Get-FACache -Detailed").ToArray();

            // The detailed view is checked by the order of its object types, so the three records
            // must come out in this order.
            Assert.Equal(new[] { "HgCacheInfo", "HgFormatInfo", "HgCacheMetrics" }, detailed.Select(o => o.BaseObject.GetType().Name));
            Assert.Equal("2.1.0.57", detailed[0].Get("BuildVersion"));
            Assert.Equal("Enabled", detailed[0].Get("AdminState"));
            Assert.Equal("Normal", detailed[0].Get("OperationalState"));
            Assert.Equal("WriteAround", detailed[0].Get("CacheMode"));
            Assert.Equal("600a0b80002a3f5c000004d55089e2a1", detailed[0].Get("CacheDeviceNaaId"));
            Assert.Equal(204800UL, detailed[1].Get("Chunks"));
            Assert.Equal(95U, detailed[2].Get("HitLatencyAvg"));
        }

        [Fact]
        public void GetFADeviceNamesEachCachedDeviceByTheDiskOfItsSerialNumber()
        {
            PSObject[] devices = fa.Run("Get-FADevice").ToArray();

            Assert.Equal(new[] { "Disk1", "Disk2" }, devices.Select(d => d.Get("Disk")));
            // The serial number is expected with its surrounding quotes, as they are stored.
            Assert.Equal("\"ZC1234ABCD\"", devices[1].Get("SerialNumber"));
            Assert.Equal("WriteThru", devices[1].Get("CacheMode"));
            Assert.Equal("02000200", devices[1].Get("SCSIAddress"));
            // Selecting by NAA id must reach the same device that the serial-number lookup names
            // Disk2.
            Assert.Equal("Disk2", fa.One("Get-FADevice -NaaIds 6000C500A1B2C3D4E5F6A7B8C9D0E1F2").Get("Disk"));
        }

        [Fact]
        public void GetFAOptionsTranslatesTheDriverOptions()
        {
            PSObject options = fa.One("Get-FAOptions");

            Assert.Equal("Enabled", options.Get("DefaultDeviceState"));
            Assert.Equal("WriteAround", options.Get("DefaultDeviceCacheMode"));
            Assert.Equal("Warning", options.Get("EventLogLevel"));
            Assert.Equal("Disabled", options.Get("ChecksumEnabled"));
            Assert.Equal(3600U, options.Get("MetricsResetInterval"));
        }

        [Fact]
        public void SetFACacheChangesTheCacheSettings()
        {
            fa.Run("Set-FACache -AdminState Disabled -CacheMode PassThru -PerfState Disabled -Force");

            PSObject cache = fa.One("Get-FACache");
            Assert.Equal("Disabled", cache.Get("AdminState"));
            Assert.Equal("Disabled", cache.Get("OperationalState"));
            Assert.Equal("PassThru", cache.Get("CacheMode"));
            Assert.Equal("Disabled", cache.Get("PerfState"));
        }

        [Fact]
        public void FormatFACacheLaysOutChunksOfTheNewSizeOverTheCacheDevice()
        {
            // Format-FACache is refused while the cache is enabled (see
            // PersistenceCacheDeviceAndFormatWaitForTheCacheToBeDisabled), so the cache is
            // disabled first.
            fa.Run("Set-FACache -AdminState Disabled -Force");
            fa.Run("Format-FACache -BlockSize 4096 -BlocksPerChunk 64 -Force");

            PSObject format = fa.One("Get-FACache -FormatInfo");
            Assert.Equal(64U, format.Get("BlocksPerChunk"));
            // 419430400 sectors of 512 bytes in chunks of 64 blocks of 4096 bytes.
            Assert.Equal(819200UL, format.Get("Chunks"));
            Assert.Equal(819200UL, format.Get("FormattedChunks"));
            // No -ReplacementPolicy was given, so this checks that the policy already in the
            // repository survives the format.
            Assert.Equal(1UL, format.Get("ReplacementPolicy"));
        }

        [Fact]
        public void SetFADeviceChangesOnlyTheDisksGiven()
        {
            fa.Run("Set-FADevice -Disks Disk2 -CacheMode WriteAround -AdminState Disabled -Force");

            PSObject[] devices = fa.Run("Get-FADevice").ToArray();
            Assert.Equal("WriteAround", devices[1].Get("CacheMode"));
            Assert.Equal("Disabled", devices[1].Get("AdminState"));
            // Disk1 was not named, so it keeps its Enabled state.
            Assert.Equal("Enabled", devices[0].Get("AdminState"));
        }

        [Fact]
        public void ResetFADeviceInvalidatesTheCachedDataOfTheDisksGiven()
        {
            fa.Run("Reset-FADevice -Disks Disk1 -Force");

            // Only Disk1's population drops to 0, and Disk2 keeps its 3000 blocks.
            Assert.Equal(new object[] { 0UL, 3000UL }, fa.Run("Get-FADevice -Metrics").Select(d => d.Get("Population")));
        }

        [Fact]
        public void ADeviceWhoseNaaIdHasNoValueIsStillResetByItsDisk()
        {
            string repository = Environment.GetEnvironmentVariable("FA_WMI_REPOSITORY");
            XDocument driver = XDocument.Load(repository);
            driver.Descendants("NaaId").First().RemoveNodes();
            driver.Save(repository);

            fa.Run("Reset-FADevice -Disks Disk1 -Force");

            Assert.Empty(fa.Errors);
            PSObject[] devices = fa.Run("Get-FADevice -Metrics").ToArray();
            Assert.Equal(new object[] { 0UL, 3000UL }, devices.Select(d => d.Get("Population")));
            // The null NAA id is shown as an empty string.
            Assert.Equal("", devices[0].Get("NaaId"));
        }

        [Fact]
        public void ClearFAMetricsClearsTheDisksGivenOrTheWholeCache()
        {
            fa.Run("Clear-FAMetrics -Disks Disk2 -Force");
            // Clearing Disk2 alone zeroes only its counters: Disk1 keeps 300 read ops, and the
            // cache-wide metrics keep their 95.
            Assert.Equal(new object[] { 300UL, 0UL }, fa.Run("Get-FADevice -Metrics").Select(d => d.Get("ReadOps")));
            Assert.Equal(95U, fa.One("Get-FACache -Metrics").Get("HitLatencyAvg"));

            fa.Run("Clear-FAMetrics -Force");
            Assert.Equal(new object[] { 0UL, 0UL }, fa.Run("Get-FADevice -Metrics").Select(d => d.Get("ReadOps")));
            Assert.Equal(0U, fa.One("Get-FACache -Metrics").Get("HitLatencyAvg"));
        }

        [Fact]
        public void SetFAOptionsCommitsTheOptionsGiven()
        {
            fa.Run("Set-FAOptions -EventLogLevel Debug -MetricsResetInterval 60 -DefaultDeviceCacheMode WriteThru -Force");

            PSObject options = fa.One("Get-FAOptions");
            Assert.Equal("Debug", options.Get("EventLogLevel"));
            Assert.Equal(60U, options.Get("MetricsResetInterval"));
            Assert.Equal("WriteThru", options.Get("DefaultDeviceCacheMode"));
            // GenIdInterval was not given, so it must keep its 300 after the other options are
            // committed.
            Assert.Equal(300U, options.Get("GenIdInterval"));
        }

        [Theory]
        [InlineData("Set-FACache -Force")]
        [InlineData("Set-FADevice -Disks Disk1 -Force")]
        [InlineData("Set-FAOptions -Force")]
        public void ASetCmdletWithNoSettingFails(string command)
        {
            // Each Set cmdlet, given only -Force and its target, must refuse to run rather than
            // write nothing.
            ErrorRecord error = fa.Fails(command);

            Assert.Equal(ErrorCategory.InvalidArgument, error.CategoryInfo.Category);
            Assert.StartsWith("No input parameters detected.", error.Exception.Message);
        }

        [Fact]
        public void CacheDeviceIdAndAdminStateTogetherAreRefused()
        {
            // Both settings are refused together, so the cache device stays Disk0 and is not
            // changed to Disk3.
            ErrorRecord error = fa.Fails("Set-FACache -CacheDeviceId Disk3 -AdminState Disabled -Force");

            Assert.Equal(ErrorCategory.InvalidArgument, error.CategoryInfo.Category);
            Assert.Equal("Disk0", fa.One("Get-FACache").Get("CacheDeviceId"));
        }

        [Fact]
        public void PersistenceCacheDeviceAndFormatWaitForTheCacheToBeDisabled()
        {
            fa.Run("Set-FACache -Persistence Enabled -CacheDeviceId Disk3 -Force");
            // While the cache is enabled, each of the two settings records its own
            // InvalidOperation error, and neither is applied.
            Assert.Equal(new[] { ErrorCategory.InvalidOperation, ErrorCategory.InvalidOperation }, fa.Errors.Select(e => e.CategoryInfo.Category));
            PSObject cache = fa.One("Get-FACache");
            Assert.Equal("Disabled", cache.Get("Persistence"));
            Assert.Equal("Disk0", cache.Get("CacheDeviceId"));

            Assert.Equal(ErrorCategory.InvalidOperation, fa.Fails("Format-FACache -BlocksPerChunk 64 -Force").CategoryInfo.Category);
            // The refused format leaves BlocksPerChunk at the 256 it had.
            Assert.Equal(256U, fa.One("Get-FACache -FormatInfo").Get("BlocksPerChunk"));

            fa.Run("Set-FACache -AdminState Disabled -Force");
            // Once the cache is disabled, the same command line applies both settings.
            fa.Run("Set-FACache -Persistence Enabled -CacheDeviceId Disk3 -Force");
            cache = fa.One("Get-FACache");
            Assert.Equal("Enabled", cache.Get("Persistence"));
            Assert.Equal("Disk3", cache.Get("CacheDeviceId"));
        }

        [Fact]
        public void AnInvalidCacheModeOrEventLogLevelChangesNothing()
        {
            // The bad mode is recorded as a single error, and Disk1's cache mode stays
            // WriteAround.
            fa.Run("Set-FADevice -Disks Disk1 -CacheMode Bogus -PerfState Disabled -Force");
            Assert.Contains("CacheMode parameter value not valid", Assert.Single(fa.Errors).Exception.Message);
            PSObject device = fa.Run("Get-FADevice -Disks Disk1").Single();
            Assert.Equal("WriteAround", device.Get("CacheMode"));
            Assert.Equal("Disabled", device.Get("PerfState"));

            // An invalid log level stops the whole command: the valid MetricsResetInterval of 60
            // is not committed either, and the interval stays 3600.
            Assert.Contains("EventLogLevel parameter not valid", fa.Fails("Set-FAOptions -MetricsResetInterval 60 -EventLogLevel Loud -Force").Exception.Message);
            Assert.Equal(3600U, fa.One("Get-FAOptions").Get("MetricsResetInterval"));
        }

        [Fact]
        public void GetFADeviceFailsForAnUnknownDiskAndForAStateNoDeviceIsIn()
        {
            ErrorRecord unknownDisk = fa.Fails("Get-FADevice -Disks Disk9");
            // A disk name that matches no device is an argument error.
            Assert.Equal(ErrorCategory.InvalidArgument, unknownDisk.CategoryInfo.Category);

            ErrorRecord noDevice = fa.Fails("Get-FADevice -OperationalState Failed");
            // A valid state that no device is in gives ObjectNotFound, not an argument error.
            Assert.Equal(ErrorCategory.ObjectNotFound, noDevice.CategoryInfo.Category);
            // The lowercase word normal is accepted, the same word as a key of
            // HgConstants.CacheOpStatesHT.
            Assert.Equal(new[] { "Disk1", "Disk2" }, fa.Run("Get-FADevice -OperationalState normal").Select(d => d.Get("Disk")));
        }

        [Fact]
        public void GetFADeviceMetricsSummarizeWeighsLatenciesByOperationsAndRoundsRates()
        {
            PSObject total = fa.One("Get-FADevice -Metrics -Summarize");

            Assert.Equal("ALL CACHE-ENABLED DISKS", total.Get("Disk"));
            // The counts are plain sums over both devices, for example 300 + 100 read ops.
            Assert.Equal(400UL, total.Get("ReadOps"));
            // (300 * 100 + 100 * 500) / 400 ops, and the same sum over 600 + 200 blocks.
            Assert.Equal(200U, total.Get("ReadLatencyPerOp"));
            Assert.Equal(100U, total.Get("ReadLatencyPerBlock"));
            // (100 * 400 + 300 * 200) / 400 ops, and over 200 + 900 blocks.
            Assert.Equal(250U, total.Get("WriteLatencyPerOp"));
            // 100000 over 1100 blocks is 90.9, and 200000 over 150 miss ops is 1333.3, so the
            // latencies drop their fraction, while OpHitRate below rounds 62.5 up to 63.
            Assert.Equal(90U, total.Get("WriteLatencyPerBlock"));
            // (200 * 80 + 50 * 120) / 250 hit ops; (100 * 1000 + 50 * 2000) / 150 miss ops.
            Assert.Equal(88U, total.Get("AvgHitLatency"));
            Assert.Equal(1333U, total.Get("AvgMissLatency"));
            Assert.Equal(8000UL, total.Get("Population"));
            // 500 of 1000 blocks hit; 250 of 400 ops hit, 62.5% rounded; 400 of 800 ops read.
            Assert.Equal(50UL, total.Get("BlockHitRate"));
            Assert.Equal(63UL, total.Get("OpHitRate"));
            Assert.Equal(50UL, total.Get("PercentReadOps"));
        }
    }
}
