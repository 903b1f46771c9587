using System;
using System.Diagnostics.CodeAnalysis;
using Dratavo.Comm.Protocol;

namespace Dratavo.MobiControl.DeploymentServer.Messages
{
    /// <summary>
    /// Job message that carries only a device id; its payload is never written to or read from the
    /// stream.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class ProcessFileSyncJobMsg : Comm.Protocol.Message, ICloneable
    {
        #pragma warning disable 0108

        #region Initialisation

        /// <summary>
        /// 61 is this message's type id and must stay distinct from ProcessJobsMsg's 60.
        /// </summary>
        public ProcessFileSyncJobMsg()
            : base(61)
        {
        }
        #endregion

        #region Properties
        [MessageLog]
        public string DeviceId { get; set; }

        #endregion
        #region Overrides

        #region Overridden Methods

        /// <summary>
        /// Clears the contents of this message (aside from header information).
        /// </summary>
        public override void Clear()
        {
            base.Clear();

            DeviceId = null;
        }

        /// <summary>
        /// Gets a <see cref="bool"/> value indicating whether this object is equal to the specified object.
        /// </summary>
        /// <param name="obj">An object object to compare with this object.</param>
        /// <returns><see langword="true"/> if the specified object is equal to this object; otherwise <see langword="false"/>.</returns>
        public override bool Equals(object obj)
        {
            var msg = obj as ProcessFileSyncJobMsg;
            if (msg == null)
            {
                return false;
            }

            // Two messages are equal only when the base class considers them equal and their
            // DeviceId matches.
            if (!base.Equals(obj))
            {
                return false;
            }
            if (DeviceId != msg.DeviceId)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets a <see cref="int"/> value that is the hash code for this object.
        /// </summary>
        /// <returns>A <see cref="int"/> value that is the hash code for this object.</returns>
        public override int GetHashCode()
        {
            // Hash comes from the base only; equal messages are also equal in the base class.
            return base.GetHashCode();
        }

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
        /// Creates a new object that is a copy of the current <see cref="ProcessFileSyncJobMsg"/> object.
        /// </summary>
        /// <returns>The new copy of this <see cref="ProcessFileSyncJobMsg"/> object.</returns>
        public object Clone()
        {
            // Shallow copy: reference members are shared with the original.
            return this.MemberwiseClone();
        }
        #endregion

        #pragma warning restore 0108
    }
}
