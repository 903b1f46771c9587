/*
 * Wraps a subtype code and a string payload in one device message, so several kinds of device
 * traffic share a single message type. Incoming mux messages are routed by subtype to a processor
 * held in a static table. Factory methods build outgoing messages, and the reply helpers reuse the
 * received instance by setting its id and payload. On the wire the message is an id byte, a
 * subtype byte and a string.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.Comm;
using Dratavo.Comm.Protocol;
using Dratavo.DorriRo.Framework.Intercom;
using System.Text.Json;
using Landanix.Contracts;

namespace Ida.Server.McMessages
{
    /// <summary>
    /// A mux message to embed other messages as payload for device
    /// </summary>
    internal sealed class DeviceMuxMsg : Message
    {

        public byte Id { get; private set; }

        public string Payload { get; private set; }

        public DeviceMessageSubtypeCode MsgType { get; private set; }

        /// <summary>
        /// Used for incoming messages; DeserializePayload fills in the properties.
        /// </summary>
        public DeviceMuxMsg() : base((byte)LandanixMessageType.DeviceMux)
        {
        }

        public DeviceMuxMsg(DeviceMessageSubtypeCode msgType, string payload) : base((byte)LandanixMessageType.DeviceMux)
        {
            // Every message built through this constructor carries a known subtype and a non-null
            // payload.
            if (msgType == DeviceMessageSubtypeCode.Unknown) throw new ArgumentException("Message subtype code is not initialized", nameof(msgType));
            MsgType = msgType;
            Payload = payload ?? throw new ArgumentNullException(nameof(payload));
        }

        // Assume single handler for a message type, for now
        private static ConcurrentDictionary<DeviceMessageSubtypeCode, Func<DeviceMuxMsg, ICommConnection, Task>> _messageProcessors = new();

        /// <summary>
        /// A later registration for the same subtype replaces the earlier one, and the static table
        /// is shared across all connections.
        /// </summary>
        public static void RegisterProcessor(DeviceMessageSubtypeCode type, Func<DeviceMuxMsg, ICommConnection, Task> processor)
        {
            _messageProcessors[type] = processor;
        }

        /// <summary>
        /// Payload must hold JSON that matches T; malformed text makes the deserializer throw.
        /// </summary>
        public T GetPayload<T>()
        {
            return JsonSerializer.Deserialize<T>(Payload);
        }

        /// <summary>
        /// The priorities are sent as a JSON object whose values are string arrays.
        /// </summary>
        public static DeviceMuxMsg CreateDeviceRebalanceMsg(IReadOnlyDictionary<string, string[]> priorities)
        {
            return new DeviceMuxMsg(DeviceMessageSubtypeCode.DeviceRebalanceMsg, JsonSerializer.Serialize(priorities));
        }

        public static DeviceMuxMsg CreateLiveViewMsg(string payload)
        {
            return new DeviceMuxMsg(DeviceMessageSubtypeCode.LiveViewMsg, payload);
        }

        public static DeviceMuxMsg CreateConfigSyncMsg(ConfigSyncMessage payload)
        {
            return new DeviceMuxMsg(DeviceMessageSubtypeCode.ConfigSyncMsg, payload.Serialize());
        }

        public static DeviceMuxMsg CreateMellerexAppMsg(string payload)
        {
            return new DeviceMuxMsg(DeviceMessageSubtypeCode.MellerexAppMsg, payload);
        }

        public static DeviceMuxMsg CreateWatchListMsg(string payload)
        {
            return new DeviceMuxMsg(DeviceMessageSubtypeCode.WatchListMsg, payload);
        }

        public static DeviceMuxMsg CreateFindDeviceMsg(string payload)
        {
            return new DeviceMuxMsg(DeviceMessageSubtypeCode.FindDevice, payload);
        }

        /// <summary>
        /// Changes and returns this received message, keeping its subtype, so the reply goes back
        /// under the request's subtype with the given id.
        /// </summary>
        public DeviceMuxMsg CreateReply(byte id, ConfigSyncMessage msg)
        {
            Id = id;
            Payload = msg.Serialize();

            return this;
        }

        public DeviceMuxMsg CreateGenericReply(byte id, string payload)
        {
            Id = id;
            Payload = payload;

            return this;
        }

        public override async Task ProcessAsync()
        {
            // A subtype with no registered processor is logged and dropped, and this method sends
            // no reply.
            if (_messageProcessors.TryGetValue(MsgType, out var processor))
            {
                await processor(this, Connection).ConfigureTaskScheduler();
            }
            else
            {
                Dratavo.Comm.Log.Error($"{Connection}: Unhandled mux message type: {MsgType}");
            }
        }

        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            writer.Write(Id);
            // The subtype is written as one byte, so only enum values from 0 to 255 survive the
            // round trip.
            writer.Write((byte)MsgType);
            writer.WriteDratavoString(Payload);
        }

        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            Id = reader.ReadByte();
            // Any byte is cast to the enum with no range check; an undefined value finds no
            // processor unless one was registered under it.
            MsgType = (DeviceMessageSubtypeCode)reader.ReadByte();
            Payload = reader.ReadDratavoString();
        }
    }
}
