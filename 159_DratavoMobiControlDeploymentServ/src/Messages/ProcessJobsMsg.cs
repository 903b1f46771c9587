/*
 * Carries a job-processing request for a device, with its options packed as bits in one unsigned
 * flag word. Each boolean property reads or writes one bit of that word through TestBit and
 * SetBit, while two read-only properties test a composite mask of several bits. File-sync rule ids
 * live in a set that is created on first add, filled by the add methods and copied out by the
 * array property. Clear resets every field, and Equals compares them field by field. The payload
 * serialize, deserialize and process overrides have empty bodies.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Dratavo.Comm.Protocol;

namespace Dratavo.MobiControl.DeploymentServer.Messages
{
    [ExcludeFromCodeCoverage]
    public class ProcessJobsMsg : Comm.Protocol.Message, ICloneable
    {
        /// <summary>
        /// Null until the first nonzero id or non-empty array is added; as a set, it keeps one copy
        /// of a repeated id and does not keep insertion order.
        /// </summary>
        private HashSet<int> _fileSyncRuleIds;

        #region Initialisation
        #pragma warning disable 0108

        public ProcessJobsMsg() : base(60) { }
        #endregion

        #region Properties

        /// <summary>
        /// Backing word for every flag property below; Flags exposes it as the enum, and Clear
        /// resets it to None.
        /// </summary>
        [MessageLog]
        protected uint _jobFlags;

        /// <summary>
        /// The casts keep all 32 bits in both directions, so combined or undefined bit patterns
        /// round-trip unchanged.
        /// </summary>
        public JobFlags Flags
        {
            get
            {
                return (JobFlags)_jobFlags;
            }

            set
            {
                _jobFlags = (uint)value;
            }
        }

        /// <summary>
        /// Tests bit 0x1 of the flag word; the setter hands that bit and the new value to SetBit,
        /// the pattern each single-bit property below follows.
        /// </summary>
        public bool PushJobs
        {
            get
            {
                return _jobFlags.TestBit((uint)JobFlags.PushJobsFlag);
            }

            set
            {
                _jobFlags.SetBit((uint)JobFlags.PushJobsFlag, value);
            }
        }

        /// <summary>
        /// Uses bit 0x2.
        /// </summary>
        public bool PushAllJobs
        {
            get
            {
                return _jobFlags.TestBit((uint)JobFlags.PushAllJobsFlag);
            }

            set
            {
                _jobFlags.SetBit((uint)JobFlags.PushAllJobsFlag, value);
            }
        }

        /// <summary>
        /// Uses bit 0x4, which is one of the five bits in the SyncFiles mask.
        /// </summary>
        public bool SyncAllFiles
        {
            get
            {
                return _jobFlags.TestBit((uint)JobFlags.SyncAllFilesFlag);
            }

            set
            {
                _jobFlags.SetBit((uint)JobFlags.SyncAllFilesFlag, value);
            }
        }

        /// <summary>
        /// Uses bit 0x8, which is also part of the SyncFiles mask.
        /// </summary>
        public bool SyncFilesOnSchedule
        {
            get
            {
                return _jobFlags.TestBit((uint)JobFlags.SyncFilesOnScheduleFlag);
            }

            set
            {
                _jobFlags.SetBit((uint)JobFlags.SyncFilesOnScheduleFlag, value);
            }
        }

        /// <summary>
        /// Uses bit 0x10, which is also part of the SyncFiles mask.
        /// </summary>
        public bool SyncFilesOnConnect
        {
            get
            {
                return _jobFlags.TestBit((uint)JobFlags.SyncFilesOnConnectFlag);
            }

            set
            {
                _jobFlags.SetBit((uint)JobFlags.SyncFilesOnConnectFlag, value);
            }
        }

        /// <summary>
        /// Uses bit 0x20, which is also part of the SyncFiles mask.
        /// </summary>
        public bool SyncFilesOnRelocation
        {
            get
            {
                return _jobFlags.TestBit((uint)JobFlags.SyncFilesOnRelocationFlag);
            }

            set
            {
                _jobFlags.SetBit((uint)JobFlags.SyncFilesOnRelocationFlag, value);
            }
        }

        /// <summary>
        /// Uses bit 0x40, the highest of the five file-sync bits.
        /// </summary>
        public bool SyncFilesOnActive
        {
            get
            {
                return _jobFlags.TestBit((uint)JobFlags.SyncFilesOnActiveFlag);
            }

            set
            {
                _jobFlags.SetBit((uint)JobFlags.SyncFilesOnActiveFlag, value);
            }
        }


        /// <summary>
        /// Tests the composite mask 0x7C rather than a single bit and has no setter, so it changes
        /// only through the five individual file-sync properties.
        /// </summary>
        public bool SyncFiles
        {
            get
            {
                return _jobFlags.TestBit((uint)JobFlags.SyncFilesFlag);
            }
        }

        /// <summary>
        /// Uses bit 0x2000, the lowest of the six content-sync bits.
        /// </summary>
        public bool SyncAllContentFiles
        {
            get
            {
                return _jobFlags.TestBit((uint)JobFlags.SyncAllContentFilesFlag);
            }

            set
            {
                _jobFlags.SetBit((uint)JobFlags.SyncAllContentFilesFlag, value);
            }
        }

        /// <summary>
        /// Uses bit 0x4000, which is also part of the SyncContentFiles mask.
        /// </summary>
        public bool SyncContentFilesOnSchedule
        {
            get
            {
                return _jobFlags.TestBit((uint)JobFlags.SyncContentFilesOnScheduleFlag);
            }

            set
            {
                _jobFlags.SetBit((uint)JobFlags.SyncContentFilesOnScheduleFlag, value);
            }
        }

        public bool SyncContentFilesOnConnect
        {
            get
            {
                return _jobFlags.TestBit((uint)JobFlags.SyncContentFilesOnConnectFlag);
            }

            set
            {
                _jobFlags.SetBit((uint)JobFlags.SyncContentFilesOnConnectFlag, value);
            }
        }

        public bool SyncContentFilesOnRelocation
        {
            get
            {
                return _jobFlags.TestBit((uint)JobFlags.SyncContentFilesOnRelocationFlag);
            }

            set
            {
                _jobFlags.SetBit((uint)JobFlags.SyncContentFilesOnRelocationFlag, value);
            }
        }

        public bool SyncContentFilesOnActive
        {
            get
            {
                return _jobFlags.TestBit((uint)JobFlags.SyncContentFilesOnActiveFlag);
            }

            set
            {
                _jobFlags.SetBit((uint)JobFlags.SyncContentFilesOnActiveFlag, value);
            }
        }

        /// <summary>
        /// Uses bit 0x40000, the highest bit in the SyncContentFiles mask.
        /// </summary>
        public bool SyncContentFilesOnDemand
        {
            get
            {
                return _jobFlags.TestBit((uint)JobFlags.SyncContentFilesOnDemandFlag);
            }

            set
            {
                _jobFlags.SetBit((uint)JobFlags.SyncContentFilesOnDemandFlag, value);
            }
        }

        /// <summary>
        /// Tests the composite mask 0x7E000 of the six content-sync bits and has no setter.
        /// </summary>
        public bool SyncContentFiles
        {
            get
            {
                return _jobFlags.TestBit((uint)JobFlags.SyncContentFilesFlag);
            }
        }

        /// <summary>
        /// Uses bit 0x1000000.
        /// </summary>
        public bool SyncAd
        {
            get
            {
                return _jobFlags.TestBit((uint)JobFlags.SyncAdFlag);
            }

            set
            {
                _jobFlags.SetBit((uint)JobFlags.SyncAdFlag, value);
            }
        }

        /// <summary>
        /// The enum member this property tests has no Flag suffix; its bit is 0x80000.
        /// </summary>
        public bool SyncDataCollectionOnly
        {
            get
            {
                return _jobFlags.TestBit((uint)JobFlags.SyncDataCollectionOnly);
            }

            set
            {
                _jobFlags.SetBit((uint)JobFlags.SyncDataCollectionOnly, value);
            }
        }

        /// <summary>
        /// Uses bit 0x100; the revoke and delete properties that follow use 0x200 and 0x400.
        /// </summary>
        public bool ProfileInstall
        {
            get
            {
                return _jobFlags.TestBit((uint)JobFlags.ProfileInstallFlag);
            }

            set
            {
                _jobFlags.SetBit((uint)JobFlags.ProfileInstallFlag, value);
            }
        }

        public bool ProfileRevoke
        {
            get
            {
                return _jobFlags.TestBit((uint)JobFlags.ProfileRevokeFlag);
            }

            set
            {
                _jobFlags.SetBit((uint)JobFlags.ProfileRevokeFlag, value);
            }
        }

        public bool ProfileDelete
        {
            get
            {
                return _jobFlags.TestBit((uint)JobFlags.ProfileDeleteFlag);
            }

            set
            {
                _jobFlags.SetBit((uint)JobFlags.ProfileDeleteFlag, value);
            }
        }

        /// <summary>
        /// Uses bit 0x2000000.
        /// </summary>
        public bool Scheduled
        {
            get
            {
                return _jobFlags.TestBit((uint)JobFlags.ScheduledFlag);
            }

            set
            {
                _jobFlags.SetBit((uint)JobFlags.ScheduledFlag, value);
            }
        }

        [MessageLog]
        public string DeviceId { get; set; }

        /// <summary>
        /// Still part of the message although it is marked obsolete; Clear sets it to 0, and Equals
        /// still compares it.
        /// </summary>
        [MessageLog]
        [Obsolete("RuleId is deprecated from MobiControl Ver 14.3")]
        public int RuleId { get; set; }

        /// <summary>
        /// Uses bit 0x4000000.
        /// </summary>
        public bool RestartFileSync
        {
            get
            {
                return _jobFlags.TestBit((uint)JobFlags.RestartFileSync);
            }

            set
            {
                _jobFlags.SetBit((uint)JobFlags.RestartFileSync, value);

            }
        }

        /// <summary>
        /// Returns null, not an empty array, when no ids are stored. Otherwise it copies the set
        /// into a new array on every read, so changes to the array do not reach the message, and
        /// the order follows the set's enumeration.
        /// </summary>
        public int[] FileSyncRuleIds
        {
            get
            {
                if (_fileSyncRuleIds == null || _fileSyncRuleIds.Count == 0)
                {
                    return null;
                }
                var fileSyncRuleIds = new int[_fileSyncRuleIds.Count];
                _fileSyncRuleIds.CopyTo(fileSyncRuleIds);
                return fileSyncRuleIds;
            }
        }

        /// <summary>
        /// This is a plain field outside the flag word, so Flags does not reflect it; Clear resets
        /// it, but Equals does not compare it.
        /// </summary>
        public bool RunDataCollection { get; set; }

        /// <summary>
        /// Equals matches this list by FileId and VersionNo in any order, and a null list never
        /// equals a non-null one.
        /// </summary>
        public List<DataTypes.Messages.ContentInfoMsg.ContentItemInfo> ContentFiles { get; set; }

        public ulong TotalSize { get; set; }

        /// <summary>
        /// Uses bit 0x8000000, the highest bit defined in the enum.
        /// </summary>
        public bool AdhocFileTransfer
        {
            get
            {
                return _jobFlags.TestBit((uint)JobFlags.AdhocFileTransfer);
            }

            set
            {
                _jobFlags.SetBit((uint)JobFlags.AdhocFileTransfer, value);

            }
        }

        #endregion
        #region Overrides

        #region Overridden Methods

        /// <summary>
        /// Clears the contents of this message (aside from header information).
        /// </summary>
        public override void Clear()
        {
            // The base clears its part first; then each field here returns to its default, and the
            // rule-id set is dropped to null rather than emptied.
            base.Clear();

            _jobFlags = (uint)JobFlags.None;
            DeviceId = null;
            RuleId = 0;
            _fileSyncRuleIds = null;
            RunDataCollection = false;
            ContentFiles = null;
            TotalSize = 0;
        }

        /// <summary>
        /// Returns 0 when the set was never created.
        /// </summary>
        public int FileSyncRuleIdCount()
        {
            return _fileSyncRuleIds?.Count ?? 0;
        }

        /// <summary>
        /// Null or empty input returns before a set is created. Otherwise the ids are merged and
        /// duplicates are dropped, so {3,5} merged with [5,7] gives {3,5,7}. An id of 0 in the
        /// array is stored, unlike with AddFileSyncRuleId.
        /// </summary>
        public void AddFileSyncRuleIds(int[] newRuleIds)
        {
            if (newRuleIds == null || newRuleIds.Length == 0)
            {
                return;
            }
            if (_fileSyncRuleIds == null)
            {
                _fileSyncRuleIds = new HashSet<int>();
            }
            _fileSyncRuleIds.UnionWith(newRuleIds);
        }
        
        /// <summary>
        /// An id of 0 returns early, so this method never stores 0.
        /// </summary>
        public void AddFileSyncRuleId(int newRuleId)
        {
            if (newRuleId == 0)
            {
                return;
            }

            if (_fileSyncRuleIds == null)
            {
                _fileSyncRuleIds = new HashSet<int>();
            }
            _fileSyncRuleIds.Add(newRuleId);
        }
        
        /// <summary>
        /// Returns false when no set exists.
        /// </summary>
        public bool FindFileSyncRuleId(int ruleId)
        {
            return _fileSyncRuleIds != null && _fileSyncRuleIds.Contains(ruleId);
        }

        /// <summary>
        /// Gets a <see cref="bool"/> value indicating whether this object is equal to the specified object.
        /// </summary>
        /// <param name="obj">An object object to compare with this object.</param>
        /// <returns><see langword="true"/> if the specified object is equal to this object; otherwise <see langword="false"/>.</returns>
        public override bool Equals(object obj)
        {
            // Any object that is not a ProcessJobsMsg, null included, compares unequal.
            var msg = obj as ProcessJobsMsg;
            if (msg == null)
            {
                return false;
            }

            // When the base already reports equality the result is true and the fields below are
            // not examined; they are compared only when the base says unequal.
            if (base.Equals(obj))
            {
                return true;
            }
            // Compares the flag word, DeviceId, RuleId, the rule-id sets, TotalSize, and whether
            // exactly one side has a null ContentFiles list.
            if (_jobFlags != msg._jobFlags || DeviceId != msg.DeviceId ||
                RuleId != msg.RuleId || !EqualFilesyncRuleIds(msg._fileSyncRuleIds) || TotalSize != msg.TotalSize ||
                ((ContentFiles != null && msg.ContentFiles == null) || (ContentFiles == null && msg.ContentFiles != null)))
            {
                return false;
            }
            if (ContentFiles != null)
            {
                // Counts must match, and then each local file must have a match on the other side
                // by FileId and VersionNo; for example, [(1,2),(4,1)] equals [(4,1),(1,2)].
                if (ContentFiles.Count != msg.ContentFiles.Count)
                {
                    return false;
                }
                foreach (var file in ContentFiles)
                {
                    if (msg.ContentFiles.Find(f => f.FileId == file.FileId && f.VersionNo == file.VersionNo) == null)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Gets a <see cref="int"/> value that is the hash code for this object.
        /// </summary>
        /// <returns>A <see cref="int"/> value that is the hash code for this object.</returns>
        public override int GetHashCode()
        {
            // Hash comes from fields that Equals compares, so field-equal messages hash alike.
            return _jobFlags.GetHashCode() ^ (DeviceId?.GetHashCode() ?? 0) ^ TotalSize.GetHashCode();
        }

        /// <summary>
        /// Processes a received message 
        /// </summary>
        public override void Process()
        {
        }

        #endregion

        #endregion

        #region ICloneable Members

        /// <summary>
        /// Creates a new object that is a copy of the current <see cref="ProcessJobsMsg"/> object.
        /// </summary>
        /// <returns>The new copy of this <see cref="ProcessJobsMsg"/> object.</returns>
        public object Clone()
        {
            // MemberwiseClone copies shallowly: the clone shares the existing rule-id set and
            // ContentFiles list, so ids added to one message through an existing set also appear
            // in the other.
            return this.MemberwiseClone();
        }
        #endregion

        /// <summary>
        /// Serializes the contents of this message to the specified stream.
        /// </summary>
        /// <param name="writer">The writer for the stream to write serialized message contents to.</param>
        protected override void SerializePayload(DratavoStreamWriter writer)
        {
        }

        /// <summary>
        /// Deserializes the contents of this message from the specified stream.
        /// </summary>
        /// <param name="reader">The reader for the stream to read serialized message contents from.</param>
        protected override void DeserializePayload(DratavoStreamReader reader)
        {
        }

        #pragma warning restore 0108

        /// <summary>
        /// Two sets are equal if they are the same reference or both null. If exactly one is null
        /// they are unequal. Otherwise their contents are compared without regard to order, so
        /// {1,2} equals {2,1}.
        /// </summary>
        private bool EqualFilesyncRuleIds(HashSet<int> fileSyncRuleIds)
        {
            if (!ReferenceEquals(_fileSyncRuleIds, fileSyncRuleIds))
            {
                if (_fileSyncRuleIds == null || fileSyncRuleIds == null)
                {
                    return false;
                }

                if (!_fileSyncRuleIds.SetEquals(fileSyncRuleIds))
                {
                    return false;
                }

            }

            return true;
        }


        /// <summary>
        /// Bit values for the flag word; no member uses 0x80, 0x800, 0x1000 or 0x100000 through
        /// 0x800000.
        /// </summary>
        public enum JobFlags : uint
        {
            None = 0,
            PushJobsFlag = 0x00001,
            PushAllJobsFlag = 0x00002,
            SyncAllFilesFlag = 0x00004,
            SyncFilesOnScheduleFlag = 0x00008,
            SyncFilesOnConnectFlag = 0x00010,
            SyncFilesOnRelocationFlag = 0x00020,
            SyncFilesOnActiveFlag = 0x00040,
            /// <summary>
            /// Composite 0x4|0x8|0x10|0x20|0x40 = 0x7C, tested by SyncFiles.
            /// </summary>
            SyncFilesFlag = SyncAllFilesFlag |  SyncFilesOnScheduleFlag | SyncFilesOnConnectFlag |
                            SyncFilesOnRelocationFlag | SyncFilesOnActiveFlag,

            ProfileInstallFlag = 0x00100,
            ProfileRevokeFlag = 0x00200,
            ProfileDeleteFlag = 0x00400,

            SyncAllContentFilesFlag = 0x02000,
            SyncContentFilesOnScheduleFlag = 0x04000,
            SyncContentFilesOnConnectFlag = 0x08000,
            SyncContentFilesOnRelocationFlag = 0x10000,
            SyncContentFilesOnActiveFlag = 0x20000,
            SyncContentFilesOnDemandFlag = 0x40000,

            /// <summary>
            /// Composite 0x2000|0x4000|0x8000|0x10000|0x20000|0x40000 = 0x7E000, tested by
            /// SyncContentFiles.
            /// </summary>
            SyncContentFilesFlag = SyncAllContentFilesFlag | SyncContentFilesOnScheduleFlag | SyncContentFilesOnConnectFlag |
                            SyncContentFilesOnRelocationFlag | SyncContentFilesOnActiveFlag | SyncContentFilesOnDemandFlag,

            SyncDataCollectionOnly = 0x00080000,

            SyncAdFlag = 0x1000000,
            ScheduledFlag = 0x2000000,
            RestartFileSync = 0x4000000,
            AdhocFileTransfer = 0x8000000
        }
    }
}
