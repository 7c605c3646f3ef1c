/*
 * Checks that InterruptedOperations keeps its list only in the stored
 * ServiceCfg.UpdateScheduler.InterruptedOperations value, which reaches settings.json as a JSON
 * array of objects with numeric Operation and Type fields. Adding returns true only for an
 * operation not yet stored. An empty list is stored as an empty string, and
 * GetFirstInterruptedOperation then returns an entry whose Operation is NoOperation rather than
 * null.
 */
using System.IO;
using Torritix.Obviria.ServiceShell.Configuration;
using Xunit;

namespace Torritix.Obviria.UpdateScheduler.Tests
{
    public class InterruptedOperationsTests : DataFolder
    {
        [Fact]
        public void AddedOperationIsFoundAfterRestart()
        {
            Assert.True(new InterruptedOperations().AddInterruptedOperation(InterruptedOperationsTypes.AutoUpdate, InterruptionTypes.ServiceNotReady));

            // Nothing is kept in memory: a new instance reads only what settings.json holds.
            Assert.Contains("InterruptedOperations", File.ReadAllText(DataFile("settings.json")));
            var next = new InterruptedOperations();
            Assert.True(next.CheckIfOperationIsInterrupted(InterruptedOperationsTypes.AutoUpdate));
            Assert.True(next.CheckForAnyInterruptedOperation());
            Assert.Equal(InterruptedOperationsTypes.AutoUpdate, next.GetFirstInterruptedOperation().Operation);
        }

        [Fact]
        public void AddingAgainOnlyUpdatesTheInterruptionType()
        {
            var operations = new InterruptedOperations();
            operations.AddInterruptedOperation(InterruptedOperationsTypes.RemindMeLater, InterruptionTypes.ServiceNotReady);

            // The repeat add returns false because the operation is already stored.
            Assert.False(operations.AddInterruptedOperation(InterruptedOperationsTypes.RemindMeLater, InterruptionTypes.ServiceRestartedOrCrashed));

            // A single entry remains, so the repeat add replaced the type instead of appending a
            // duplicate.
            Assert.Equal("[{\"Operation\":1,\"Type\":1}]", (string)ServiceCfg.UpdateScheduler.InterruptedOperations);
            // Returns false for an operation that is not stored.
            Assert.False(operations.UpdateInterruptionType(InterruptedOperationsTypes.AutoUpdate, InterruptionTypes.ServiceNotReady));
        }

        [Fact]
        public void RemovingTheLastOperationLeavesTheStoredValueEmpty()
        {
            var operations = new InterruptedOperations();
            operations.AddInterruptedOperation(InterruptedOperationsTypes.AutoUpdate, InterruptionTypes.ServiceNotReady);
            operations.AddInterruptedOperation(InterruptedOperationsTypes.DeferAutoUpdate, InterruptionTypes.ServiceNotReady);

            Assert.True(operations.RemoveInterruptedOperation(InterruptedOperationsTypes.AutoUpdate));
            // After the first-added entry is removed, the next remaining entry becomes first.
            Assert.Equal(InterruptedOperationsTypes.DeferAutoUpdate, operations.GetFirstInterruptedOperation().Operation);
            Assert.True(operations.RemoveInterruptedOperation(InterruptedOperationsTypes.DeferAutoUpdate));

            // The stored value becomes an empty string, not an empty JSON array.
            Assert.Equal("", (string)ServiceCfg.UpdateScheduler.InterruptedOperations);
            Assert.False(operations.RemoveInterruptedOperation(InterruptedOperationsTypes.DeferAutoUpdate));
            // On an empty list this yields an entry with NoOperation instead of null, so callers
            // can read Operation without a null check.
            Assert.Equal(InterruptedOperationsTypes.NoOperation, operations.GetFirstInterruptedOperation().Operation);
        }

        [Fact]
        public void RemoveAllClearsEveryOperation()
        {
            var operations = new InterruptedOperations();
            operations.AddInterruptedOperation(InterruptedOperationsTypes.AutoUpdate, InterruptionTypes.ServiceNotReady);
            operations.AddInterruptedOperation(InterruptedOperationsTypes.RemindMeLater, InterruptionTypes.ServiceNotReady);

            // Returns true here because there were entries to clear.
            Assert.True(operations.RemoveAllInterruptedOperations());

            Assert.False(operations.CheckForAnyInterruptedOperation());
        }
    }
}
