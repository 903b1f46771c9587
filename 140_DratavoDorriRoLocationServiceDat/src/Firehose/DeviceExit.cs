/*
 * Holds one record made of a nested device message, a nested location message, a visit id, a visit
 * duration, entry and exit timestamps with matching date-time strings, a time zone and two
 * classification strings, and converts it to and from the protobuf binary wire format. Reading
 * goes through the static Parser or MergeFrom(CodedInputStream), which hands control to
 * InternalMergeFrom. Writing goes through WriteTo, which hands control to InternalWriteTo, and
 * CalculateSize must report exactly the byte count InternalWriteTo emits. A field holding its
 * default value (a null message, an empty string or zero) is never written and never overwrites on
 * merge, so default and unset cannot be told apart. Tags that match no field are kept in
 * _unknownFields and written back out unchanged.
 */
using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose;

[global::System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
public sealed class DeviceExit : pb::IMessage<DeviceExit>
    , pb::IMessage
    , global::System.IEquatable<DeviceExit>
    , pb::IDeepCloneable<DeviceExit>
    , pb::IBufferMessage
{
    /// <summary>
    /// Stays null until InternalMergeFrom meets a tag it has no case for. Equality, hashing, sizing
    /// and writing all treat null as "no unknown fields", so it must not be assumed non-null.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    /// <summary>
    /// A single shared parser whose factory creates an empty DeviceExit for each parse, then fills
    /// it through InternalMergeFrom.
    /// </summary>
    private static readonly pb::MessageParser<DeviceExit> _parser = new pb::MessageParser<DeviceExit>(() => new DeviceExit());

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<DeviceExit> Parser
    {
        get { return _parser; }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor
    {
        // Looks up this message's descriptor by its position in the reflection class's message
        // list, so that index has to match the order of message types in that descriptor.
        get { return DnaspacesGrpcProtoSpecV129StandardReflection.Descriptor.MessageTypes[24]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor
    {
        get { return Descriptor; }
    }

    /// <summary>Field number for the "device" field.</summary>
    public const int DeviceFieldNumber = 1;

    /// <summary>
    /// A null value here means the field is absent. Writing, sizing and hashing skip it, and
    /// merging or parsing creates an empty instance on demand.
    /// </summary>
    private global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.Device device_;

    /// <summary>Field number for the "location" field.</summary>
    public const int LocationFieldNumber = 2;

    private global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.Location location_;

    /// <summary>Field number for the "visit_id" field.</summary>
    public const int VisitIdFieldNumber = 3;

    /// <summary>
    /// Every string field starts as "" rather than null, and each string setter rejects null. This
    /// is what lets the Length checks in hashing, sizing, writing and merging run without null
    /// tests.
    /// </summary>
    private string visitId_ = "";

    /// <summary>Field number for the "visit_duration_minutes" field.</summary>
    public const int VisitDurationMinutesFieldNumber = 4;

    /// <summary>
    /// Zero is the default, so a duration of 0 is not put on the wire and reads back as unset.
    /// </summary>
    private int visitDurationMinutes_;

    /// <summary>Field number for the "entry_timestamp" field.</summary>
    public const int EntryTimestampFieldNumber = 5;

    /// <summary>
    /// Zero is the default. A timestamp of exactly 0 is therefore omitted when written and cannot
    /// be told apart from a missing one.
    /// </summary>
    private long entryTimestamp_;

    /// <summary>Field number for the "entry_date_time" field.</summary>
    public const int EntryDateTimeFieldNumber = 6;

    private string entryDateTime_ = "";

    /// <summary>Field number for the "exit_timestamp" field.</summary>
    public const int ExitTimestampFieldNumber = 7;

    private long exitTimestamp_;

    /// <summary>Field number for the "exit_date_time" field.</summary>
    public const int ExitDateTimeFieldNumber = 8;

    private string exitDateTime_ = "";

    /// <summary>Field number for the "time_zone" field.</summary>
    public const int TimeZoneFieldNumber = 9;

    private string timeZone_ = "";

    /// <summary>Field number for the "device_classification" field.</summary>
    public const int DeviceClassificationFieldNumber = 10;

    private string deviceClassification_ = "";

    /// <summary>Field number for the "visit_classification" field.</summary>
    public const int VisitClassificationFieldNumber = 11;

    private string visitClassification_ = "";

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public DeviceExit()
    {
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public DeviceExit(DeviceExit other) : this()
    {
        // Nested messages are cloned rather than shared, so editing the copy's Device or Location
        // leaves the source untouched. Strings below can be shared because .NET strings are
        // immutable.
        device_ = other.device_ != null ? other.device_.Clone() : null;
        location_ = other.location_ != null ? other.location_.Clone() : null;
        visitId_ = other.visitId_;
        visitDurationMinutes_ = other.visitDurationMinutes_;
        entryTimestamp_ = other.entryTimestamp_;
        entryDateTime_ = other.entryDateTime_;
        exitTimestamp_ = other.exitTimestamp_;
        exitDateTime_ = other.exitDateTime_;
        timeZone_ = other.timeZone_;
        deviceClassification_ = other.deviceClassification_;
        visitClassification_ = other.visitClassification_;
        // Unknown fields are cloned too, so the copy re-emits the same unrecognised data the
        // source would.
        _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public DeviceExit Clone()
    {
        // Relies on the copy constructor, so any new field must be added there or clones will
        // silently drop it.
        return new DeviceExit(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.Device Device
    {
        get { return device_; }
        set
        {
            // Accepts null. Assigning null clears the nested message, so it is no longer written,
            // counted in the size or hashed.
            device_ = value;
        }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.Location Location
    {
        get { return location_; }
        set
        {
            location_ = value;
        }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string VisitId
    {
        get { return visitId_; }
        set
        {
            // CheckNotNull throws on null, which upholds the rule that string fields are never
            // null. To clear the field, assign "" instead.
            visitId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
        }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int VisitDurationMinutes
    {
        get { return visitDurationMinutes_; }
        set
        {
            visitDurationMinutes_ = value;
        }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long EntryTimestamp
    {
        get { return entryTimestamp_; }
        set
        {
            entryTimestamp_ = value;
        }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string EntryDateTime
    {
        get { return entryDateTime_; }
        set
        {
            entryDateTime_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
        }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long ExitTimestamp
    {
        get { return exitTimestamp_; }
        set
        {
            exitTimestamp_ = value;
        }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string ExitDateTime
    {
        get { return exitDateTime_; }
        set
        {
            exitDateTime_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
        }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string TimeZone
    {
        get { return timeZone_; }
        set
        {
            timeZone_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
        }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string DeviceClassification
    {
        get { return deviceClassification_; }
        set
        {
            deviceClassification_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
        }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string VisitClassification
    {
        get { return visitClassification_; }
        set
        {
            visitClassification_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
        }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other)
    {
        // The "as" cast yields null for a different type or for null, and the typed overload
        // returns false in that case.
        return Equals(other as DeviceExit);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(DeviceExit other)
    {
        if (ReferenceEquals(other, null))
        {
            return false;
        }
        if (ReferenceEquals(other, this))
        {
            return true;
        }
        // object.Equals treats two null nested messages as equal and a single null as unequal.
        // Otherwise it defers to the nested message's own Equals, so the comparison is deep.
        if (!object.Equals(Device, other.Device)) return false;
        if (!object.Equals(Location, other.Location)) return false;
        // String != compares contents ordinally, so two separately read but identical ids compare
        // equal.
        if (VisitId != other.VisitId) return false;
        if (VisitDurationMinutes != other.VisitDurationMinutes) return false;
        if (EntryTimestamp != other.EntryTimestamp) return false;
        if (EntryDateTime != other.EntryDateTime) return false;
        if (ExitTimestamp != other.ExitTimestamp) return false;
        if (ExitDateTime != other.ExitDateTime) return false;
        if (TimeZone != other.TimeZone) return false;
        if (DeviceClassification != other.DeviceClassification) return false;
        if (VisitClassification != other.VisitClassification) return false;
        // The static Equals returns true when both sets are null, so two messages that never saw
        // unknown tags can still be equal.
        return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode()
    {
        // Fields at their default contribute nothing, which keeps the hash consistent with Equals.
        // For example, a fresh message and one whose VisitId was set to "" both hash to 1.
        int hash = 1;
        if (device_ != null) hash ^= Device.GetHashCode();
        if (location_ != null) hash ^= Location.GetHashCode();
        if (VisitId.Length != 0) hash ^= VisitId.GetHashCode();
        if (VisitDurationMinutes != 0) hash ^= VisitDurationMinutes.GetHashCode();
        if (EntryTimestamp != 0L) hash ^= EntryTimestamp.GetHashCode();
        if (EntryDateTime.Length != 0) hash ^= EntryDateTime.GetHashCode();
        if (ExitTimestamp != 0L) hash ^= ExitTimestamp.GetHashCode();
        if (ExitDateTime.Length != 0) hash ^= ExitDateTime.GetHashCode();
        if (TimeZone.Length != 0) hash ^= TimeZone.GetHashCode();
        if (DeviceClassification.Length != 0) hash ^= DeviceClassification.GetHashCode();
        if (VisitClassification.Length != 0) hash ^= VisitClassification.GetHashCode();
        if (_unknownFields != null)
        {
            hash ^= _unknownFields.GetHashCode();
        }
        return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString()
    {
        return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output)
    {
        // WriteRawMessage routes back into InternalWriteTo through IBufferMessage, so all field
        // logic lives there.
        output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output)
    {
        // Fields are written in ascending field-number order, and each one only when it differs
        // from its default.
        if (device_ != null) {
            // A tag is the field number shifted left three bits, OR'd with the wire type. For
            // field 1 with length-delimited type 2, that is (1 << 3) | 2 = 10.
            output.WriteRawTag(10);
            output.WriteMessage(Device);
        }
        if (location_ != null) {
            output.WriteRawTag(18);
            output.WriteMessage(Location);
        }
        if (VisitId.Length != 0) {
            output.WriteRawTag(26);
            output.WriteString(VisitId);
        }
        if (VisitDurationMinutes != 0) {
            // Field 4 uses varint wire type 0, giving (4 << 3) | 0 = 32. Under protobuf's int32
            // encoding, a negative duration takes ten bytes on the wire.
            output.WriteRawTag(32);
            output.WriteInt32(VisitDurationMinutes);
        }
        if (EntryTimestamp != 0L) {
            // Field 5 as a varint gives (5 << 3) | 0 = 40. Field 7 below follows the same rule and
            // gives 56.
            output.WriteRawTag(40);
            output.WriteInt64(EntryTimestamp);
        }
        if (EntryDateTime.Length != 0) {
            output.WriteRawTag(50);
            output.WriteString(EntryDateTime);
        }
        if (ExitTimestamp != 0L) {
            output.WriteRawTag(56);
            output.WriteInt64(ExitTimestamp);
        }
        if (ExitDateTime.Length != 0) {
            output.WriteRawTag(66);
            output.WriteString(ExitDateTime);
        }
        if (TimeZone.Length != 0) {
            // Field 9 is length-delimited, giving (9 << 3) | 2 = 74. The string is written as a
            // byte length followed by its UTF-8 bytes.
            output.WriteRawTag(74);
            output.WriteString(TimeZone);
        }
        if (DeviceClassification.Length != 0) {
            output.WriteRawTag(82);
            output.WriteString(DeviceClassification);
        }
        if (VisitClassification.Length != 0) {
            output.WriteRawTag(90);
            output.WriteString(VisitClassification);
        }
        if (_unknownFields != null) {
            // Unknown fields are appended after every known field, so the bytes a reader did not
            // understand survive a read-then-write round trip.
            _unknownFields.WriteTo(ref output);
        }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize()
    {
        // Must mirror InternalWriteTo branch for branch. If either one changes without the other,
        // the size the library computes for the buffer will not match the bytes written.
        int size = 0;
        if (device_ != null) {
            // The 1 counts the tag byte. Every tag here is 90 or less, so each fits in a single
            // varint byte. ComputeMessageSize adds the nested length prefix plus the nested
            // content.
            size += 1 + pb::CodedOutputStream.ComputeMessageSize(Device);
        }
        if (location_ != null) {
            size += 1 + pb::CodedOutputStream.ComputeMessageSize(Location);
        }
        if (VisitId.Length != 0) {
            // ComputeStringSize counts the length prefix plus the UTF-8 byte count, not the char
            // count. For example, "ab" costs 1 + 1 + 2 = 4 bytes in total.
            size += 1 + pb::CodedOutputStream.ComputeStringSize(VisitId);
        }
        if (VisitDurationMinutes != 0) {
            // Computes the varint length the same way WriteInt32 encodes it, so a negative value
            // is counted as ten bytes.
            size += 1 + pb::CodedOutputStream.ComputeInt32Size(VisitDurationMinutes);
        }
        if (EntryTimestamp != 0L) {
            size += 1 + pb::CodedOutputStream.ComputeInt64Size(EntryTimestamp);
        }
        if (EntryDateTime.Length != 0) {
            size += 1 + pb::CodedOutputStream.ComputeStringSize(EntryDateTime);
        }
        if (ExitTimestamp != 0L) {
            size += 1 + pb::CodedOutputStream.ComputeInt64Size(ExitTimestamp);
        }
        if (ExitDateTime.Length != 0) {
            size += 1 + pb::CodedOutputStream.ComputeStringSize(ExitDateTime);
        }
        if (TimeZone.Length != 0) {
            size += 1 + pb::CodedOutputStream.ComputeStringSize(TimeZone);
        }
        if (DeviceClassification.Length != 0) {
            size += 1 + pb::CodedOutputStream.ComputeStringSize(DeviceClassification);
        }
        if (VisitClassification.Length != 0) {
            size += 1 + pb::CodedOutputStream.ComputeStringSize(VisitClassification);
        }
        if (_unknownFields != null) {
            // Adds the bytes of the retained unknown fields, matching the write of _unknownFields
            // in InternalWriteTo.
            size += _unknownFields.CalculateSize();
        }
        return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(DeviceExit other)
    {
        // Merging from null leaves the message unchanged.
        if (other == null) {
            return;
        }
        if (other.device_ != null) {
            // An empty nested message is created only when none exists. The incoming one is then
            // merged into it rather than assigned, so existing nested fields that the other side
            // leaves at default are kept.
            if (device_ == null) {
                Device = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.Device();
            }
            Device.MergeFrom(other.Device);
        }
        if (other.location_ != null) {
            if (location_ == null) {
                Location = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.Location();
            }
            Location.MergeFrom(other.Location);
        }
        // Only non-default values overwrite, so a merge can never clear a field. For example, if
        // this VisitId is "a" and other's is "", it stays "a". If other's is "b", it becomes "b".
        if (other.VisitId.Length != 0) {
            VisitId = other.VisitId;
        }
        if (other.VisitDurationMinutes != 0) {
            VisitDurationMinutes = other.VisitDurationMinutes;
        }
        if (other.EntryTimestamp != 0L) {
            EntryTimestamp = other.EntryTimestamp;
        }
        if (other.EntryDateTime.Length != 0) {
            EntryDateTime = other.EntryDateTime;
        }
        if (other.ExitTimestamp != 0L) {
            ExitTimestamp = other.ExitTimestamp;
        }
        if (other.ExitDateTime.Length != 0) {
            ExitDateTime = other.ExitDateTime;
        }
        if (other.TimeZone.Length != 0) {
            TimeZone = other.TimeZone;
        }
        if (other.DeviceClassification.Length != 0) {
            DeviceClassification = other.DeviceClassification;
        }
        if (other.VisitClassification.Length != 0) {
            VisitClassification = other.VisitClassification;
        }
        // Combines both unknown-field sets into this message's set, creating one when this side
        // had none.
        _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input)
    {
        // ReadRawMessage routes into InternalMergeFrom. Because it merges, reading into a message
        // that already holds data combines the two.
        input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input)
    {
        uint tag;
        // ReadTag returns 0 once the input or the current length-limited region is used up, which
        // ends the loop normally.
        while ((tag = input.ReadTag()) != 0) {
            // Wire type 4 marks the end of a group, so the loop stops parsing there.
            if ((tag & 7) == 4) {
                // Abort on any end group tag.
                return;
            }
            switch (tag) {
                // Receives any tag with no case below, including a known field number sent with
                // the wrong wire type. For example, field 1 sent as a varint gives tag 8, which
                // lands here and is kept as unknown.
                default:
                    _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
                case 10: {
                    // When field 1 appears more than once, later copies merge into the same Device
                    // instead of replacing it, following protobuf's rule for embedded messages.
                    if (device_ == null) {
                        Device = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.Device();
                    }
                    input.ReadMessage(Device);
                    break;
                }
                case 18: {
                    if (location_ == null) {
                        Location = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.Location();
                    }
                    input.ReadMessage(Location);
                    break;
                }
                case 26: {
                    // Scalar and string fields take the last value seen. Reads go through the
                    // property setters, which also keep the strings non-null.
                    VisitId = input.ReadString();
                    break;
                }
                case 32: {
                    VisitDurationMinutes = input.ReadInt32();
                    break;
                }
                case 40: {
                    EntryTimestamp = input.ReadInt64();
                    break;
                }
                case 50: {
                    EntryDateTime = input.ReadString();
                    break;
                }
                case 56: {
                    ExitTimestamp = input.ReadInt64();
                    break;
                }
                case 66: {
                    ExitDateTime = input.ReadString();
                    break;
                }
                case 74: {
                    TimeZone = input.ReadString();
                    break;
                }
                case 82: {
                    DeviceClassification = input.ReadString();
                    break;
                }
                case 90: {
                    VisitClassification = input.ReadString();
                    break;
                }
            }
        }
    }
}
