/*
 * Keeps a list of interrupted operations, each paired with the kind of interruption, as a JSON
 * array in the UpdateScheduler configuration value so it can be read back later. Every read
 * deserializes the stored string again, and every change serializes the whole list back, so no
 * copy stays in memory between calls. All instances share one static lock and one static flag. The
 * flag starts true and is cleared when a removal fails; while it is false, callers are told that
 * nothing is pending.
 */
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Configuration;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Torritix.Obviria.UpdateScheduler
{
    public class InterruptedOperations
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(InterruptedOperations));

        /// <summary>
        /// JSON text of an empty list, used to spot when a removal has emptied the list.
        /// </summary>
        private readonly string EmptyList = "[]";

        /// <summary>
        /// Shared by all instances. C# lock is reentrant, so methods holding it can call the
        /// property or each other on the same thread without deadlock.
        /// </summary>
        private static readonly object _interruptedOperationLock = new object();

        static InterruptedOperations()
        {
            IsSafeToStart = true;
        }

        /// <summary>
        /// Returns a fresh list on each access, so changes to it are lost unless serialized back. A
        /// null or empty stored value gives an empty list; malformed JSON is logged and rethrown.
        /// </summary>
        private static List<InterruptedOperationsInfo> InterruptedOperationsList
        {
            get
            {
                try
                {
                    lock (_interruptedOperationLock)
                    {
                        string serializedList = ServiceCfg.UpdateScheduler.InterruptedOperations;
                        if (string.IsNullOrEmpty(serializedList))
                        {
                            return new List<InterruptedOperationsInfo>();
                        }
                        return JsonConvert.DeserializeObject<List<InterruptedOperationsInfo>>(serializedList);
                    }
                }
                catch (Exception ex)
                {
                    _Logger.Error(ex.ToString(), ex);
                    throw;
                }
            }
        }

        public InterruptedOperationsInfo GetFirstInterruptedOperation()
        {
            lock (_interruptedOperationLock)
            {
                // Two separate reads of the property, each deserializing again; holding the lock
                // keeps them consistent with writers that use the same lock.
                if (IsSafeToStart && InterruptedOperationsList.Count > 0)
                {
                    return InterruptedOperationsList.FirstOrDefault();
                }
                // Returns a sentinel instead of null, so callers test Operation against
                // NoOperation.
                return new InterruptedOperationsInfo() { Operation = InterruptedOperationsTypes.NoOperation };
            }
        }

        public bool AddInterruptedOperation(InterruptedOperationsTypes interruptedOperation, InterruptionTypes interruptionType)
        {
            try
            {
                lock (_interruptedOperationLock)
                {
                    // Checked under the lock, so no other thread adds or removes the operation in between.
                    if (CheckIfOperationIsInterrupted(interruptedOperation))
                    {
                        // An existing entry only has its type changed. False means no new entry
                        // was added. Example: Scan stored with ServiceNotReady, then added with
                        // ServiceRestartedOrCrashed, stays one entry with the new type.
                        UpdateInterruptionType(interruptedOperation, interruptionType);
                        return false;
                    }

                    List<InterruptedOperationsInfo> list = InterruptedOperationsList;
                    list.Add(new InterruptedOperationsInfo() { Operation = interruptedOperation, Type = interruptionType });
                    // The whole list, with the new entry appended, replaces the stored value.
                    ServiceCfg.UpdateScheduler.InterruptedOperations = JsonConvert.SerializeObject(list);

                    _Logger.Info($"Adding Operation: {interruptedOperation}, Type: {interruptionType} to InterruptedOperations list. It will be removed once the operation is successfully completed");
                }
                return true;
            }
            catch (Exception ex)
            {
                _Logger.Error(ex.ToString(), ex);
                throw;
            }
        }

        public bool CheckIfOperationIsInterrupted(InterruptedOperationsTypes interruptedOperation)
        {
            lock (_interruptedOperationLock)
            {
                return InterruptedOperationsList.Any(op => op.Operation == interruptedOperation);
            }
        }

        public bool UpdateInterruptionType(InterruptedOperationsTypes interruptedOperation, InterruptionTypes interruption)
        {
            lock (_interruptedOperationLock)
            {
                List<InterruptedOperationsInfo> list = InterruptedOperationsList;
                // If an operation were stored twice, only the first match would be changed.
                InterruptedOperationsInfo operationInfo = list.FirstOrDefault(op => op.Operation == interruptedOperation);
                if (operationInfo == null)
                {
                    return false;
                }
                InterruptionTypes lastInterruptionType = operationInfo.Type;
                operationInfo.Type = interruption;
                // operationInfo belongs to the deserialized copy, so the change persists only
                // through this write.
                ServiceCfg.UpdateScheduler.InterruptedOperations = JsonConvert.SerializeObject(list);

                _Logger.Info($"Updating registry Operation: {interruptedOperation}, Type: {lastInterruptionType} to  Operation: {interruptedOperation}, Type: {operationInfo.Type}");
                return true;
            }
        }

        public bool CheckForAnyInterruptedOperation()
        {
            lock (_interruptedOperationLock)
            {
                return IsSafeToStart && InterruptedOperationsList.Any();
            }
        }

        public bool RemoveAllInterruptedOperations()
        {
            try
            {
                lock (_interruptedOperationLock)
                {
                    // Stores an empty string rather than "[]", which the property reads as an
                    // empty list.
                    ServiceCfg.UpdateScheduler.InterruptedOperations = string.Empty;
                }
                return true;
            }
            catch (Exception ex)
            {
                _Logger.Error(ex.ToString(), ex);
                // The private setter is set true only in the static constructor, so after this
                // failure the first-operation and any-operation checks report nothing pending
                // until the process restarts.
                IsSafeToStart = false;
                throw;
            }
        }

        public bool RemoveInterruptedOperation(InterruptedOperationsTypes interruptedOperation)
        {
            try
            {
                lock (_interruptedOperationLock)
                {
                    List<InterruptedOperationsInfo> list = InterruptedOperationsList;
                    if (!list.Any(op => op.Operation == interruptedOperation))
                    {
                        _Logger.Warn($"{interruptedOperation} does not exist in InterruptedOperations registry key.");
                        return false;
                    }
                    // Removes every entry with this operation, duplicates included.
                    list.RemoveAll(op => op.Operation == interruptedOperation);
                    string serializedList = JsonConvert.SerializeObject(list);
                    // Example: removing Scan when it is the only entry serializes to "[]", which
                    // is stored as "" to match the cleared state.
                    ServiceCfg.UpdateScheduler.InterruptedOperations = (serializedList == EmptyList) ? "" : serializedList;
                }

                _Logger.Info($"{interruptedOperation} is deleted from InterruptedOperations registry key");
                return true;
            }
            catch (Exception ex)
            {
                _Logger.Error(ex.ToString(), ex);
                IsSafeToStart = false;
                throw;
            }
        }

        public static bool IsSafeToStart { get; private set; }
    }

    /// <summary>
    /// NoOperation = -1 serves as the sentinel for the no-operation case. With JsonConvert's
    /// default settings as called here, enums are written as numbers, so these values must stay
    /// fixed for stored lists to read back correctly.
    /// </summary>
    [Serializable]
    [DataContract(Name = "InterruptedOperationsTypes")]
    public enum InterruptedOperationsTypes
    {
        [EnumMember(Value = "NoOperation")]
        NoOperation = -1,

        [EnumMember(Value = "AutoUpdate")]
        AutoUpdate = 0,

        [EnumMember(Value = "RemindMeLater")]
        RemindMeLater = 1,

        [EnumMember(Value = "DeferAutoUpdate")]
        DeferAutoUpdate = 2,

        [EnumMember(Value = "Scan")]
        Scan = 3,

        [EnumMember(Value = "Apply")]
        Apply = 4,

        [EnumMember(Value = "NetworkDisconnected")]
        NetworkDisconnected = 5,
    }

    /// <summary>
    /// Stored with each operation to record why it was left unfinished.
    /// </summary>
    [Serializable]
    [DataContract(Name = "InterruptionTypes")]
    public enum InterruptionTypes
    {
        [EnumMember(Value = "ServiceNotReady")]
        ServiceNotReady = 0,

        [EnumMember(Value = "ServiceRestartedOrCrashed")]
        ServiceRestartedOrCrashed = 1,
    }

    /// <summary>
    /// One stored entry. Operation is the only key used for lookups, updates and removals.
    /// </summary>
    [Serializable]
    [DataContract(Name = "InterruptedOperationsInfo")]
    public class InterruptedOperationsInfo
    {
        [DataMember(Name = "Operation")]
        public InterruptedOperationsTypes Operation { get; set; }

        [DataMember(Name = "Type")]
        public InterruptionTypes Type { get; set; }
    }
}
