/*
 * Checks the layers beneath HgService's authorization check. The first test confirms that each
 * word the module offers maps to an enum and back: the word is lower-cased and looked up in a
 * HashTable of the HgConstants class, and the resulting enum, used as an index into the matching
 * word array, must give back the same word. The other tests run cmdlets through HgPowerShell. One
 * checks that a change it makes is read back by a separate module session; the other checks that a
 * terminating error keeps its category.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management.Automation;
using Xunit;

namespace flashaccel.Tests
{
    /// <summary>
    /// What HgService's operations rest on behind the authorization check: the word tables that map
    /// the cmdlets' words to the wire enums, and running the cmdlets through HgPowerShell.
    /// </summary>
    public class HgServiceTests : IDisposable
    {
        private readonly FlashAccelModule fa = new FlashAccelModule();

        public HgServiceTests()
        {
            // Called only for its side effect; the returned instance is not used.
            LogUtility.GetUniqueInstance("FAService.txt");
        }

        public void Dispose()
        {
            fa.Dispose();
        }

        [Fact]
        public void EveryWordOfTheModuleMapsToTheWireValueOfTheSameMeaningAndBack()
        {
            foreach (string word in HgUtility.AdminStates)
            {
                // For example, "enabled" yields AS_ENABLED, and that enum's position in
                // AdminStates must hold the module's original spelling. This means the HashTable
                // keys are lower case while the arrays keep the cmdlets' casing.
                Assert.Equal(word, HgConstants.AdminStates[(int)(AdminStateEnum)HgConstants.AdminStatesHT[word.ToLower()]]);
            }
            foreach (string word in HgUtility.CacheModes)
            {
                Assert.Equal(word, HgConstants.CacheModes[(int)(CacheModeEnum)HgConstants.CacheModesHT[word.ToLower()]]);
            }
            foreach (string word in HgUtility.EventLogLevels)
            {
                Assert.Equal(word, HgConstants.EventLogLevels[(int)(EventLogLevelEnum)HgConstants.EventLogLevelsHT[word.ToLower()]]);
            }
            // Operational states are checked through enum names rather than a word array, so
            // HgUtility.OperationalStates must list the words in exactly this enum order.
            Assert.Equal(new[] { "OP_DISABLED", "OP_NORMAL", "OP_PENDING", "OP_DEGRADED", "OP_FAILED" },
                HgUtility.OperationalStates.Select(word => ((OperationalStateEnum)HgConstants.CacheOpStatesHT[word.ToLower()]).ToString()));
            Assert.Equal(AdminStateEnum.AS_ENABLED, HgConstants.AdminStatesHT["enabled"]);
            Assert.Equal(CacheModeEnum.CM_WRITEAROUND, HgConstants.CacheModesHT["writearound"]);
            Assert.Equal(EventLogLevelEnum.SEV_INFO, HgConstants.EventLogLevelsHT["informational"]);
        }

        [Fact]
        public void HgPowerShellRunsTheCmdletWithSwitchesAndCommaJoinedArguments()
        {
            // A null value stands for a switch such as -Force, and the two NAA ids reach the
            // cmdlet as one comma-joined string.
            HgPowerShell.HgExecutePsCommand("Set-FADevice",
                new KeyValuePair<string, Object>("NaaIds", string.Join(",", new List<string> { "600508b1001c4d2a8f3e6b7c9d0e1f21", "6000c500a1b2c3d4e5f6a7b8c9d0e1f2" }.ToArray())),
                new KeyValuePair<string, Object>("CacheMode", HgConstants.CacheModes[(int)CacheModeEnum.CM_PASSTHRU]),
                new KeyValuePair<string, Object>("Force", null));
            Collection<PSObject> detailed = HgPowerShell.HgExecutePsCommand("get-facache", new KeyValuePair<string, Object>("detailed", null));

            // Passing the command name in lower case still works, because PowerShell matches
            // cmdlet names without regard to case.
            Assert.Equal(3, detailed.Count);
            // A new session reads back the CM_PASSTHRU word set above as "PassThru" on both disks.
            Assert.Equal(new object[] { "PassThru", "PassThru" }, fa.Run("Get-FADevice -Disks Disk1,Disk2").Select(d => d.Get("CacheMode")));
        }

        [Fact]
        public void ACmdletsTerminatingErrorReachesHgServiceWithItsCategory()
        {
            // IsAssignableFrom also accepts subclasses, so any RuntimeException carrying the
            // cmdlet's ErrorRecord passes.
            RuntimeException e = Assert.IsAssignableFrom<RuntimeException>(Record.Exception(() =>
                HgPowerShell.HgExecutePsCommand("Get-FADevice", new KeyValuePair<string, Object>("Disks", "Disk9"))));

            Assert.Equal(ErrorCategory.InvalidArgument, e.ErrorRecord.CategoryInfo.Category);
        }
    }
}
