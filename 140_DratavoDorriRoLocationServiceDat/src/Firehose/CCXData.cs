#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose {

  #region Messages

  /// <summary>
  /// *
  ///CCXData
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed partial class CCXData : pb::IMessage<CCXData>
      , pb::IBufferMessage
  {
    /// <summary>
    /// One parser is shared by every caller; its factory creates an empty CCXData, which the
    /// library then fills through InternalMergeFrom.
    /// </summary>
    private static readonly pb::MessageParser<CCXData> _parser = new pb::MessageParser<CCXData>(() => new CCXData());
    /// <summary>
    /// Holds fields read from the wire whose tag this class does not handle; it stays null until
    /// the first one arrives. These fields are written back after the known fields, so data from a
    /// newer schema survives a parse-then-write round trip, though not in its original position.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    /// <summary>
    /// Parse bytes or streams through this, for example CCXData.Parser.ParseFrom(bytes); the result
    /// is a new instance filled by InternalMergeFrom.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<CCXData> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Index 44 selects this message from the top-level message types of the reflection class's
      // file descriptor, so it depends on the order of messages in that descriptor; reflection and
      // the JSON formatter used by ToString read field names from it.
      get { return global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.DnaspacesGrpcProtoSpecV129StandardReflection.Descriptor.MessageTypes[44]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      // The interface version returns the same static descriptor, so code holding only an IMessage
      // sees the same schema as code naming the type.
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public CCXData() {
      // OnConstruction is a partial hook; if no other part of the class implements it, the C#
      // compiler removes the call and construction does nothing extra.
      OnConstruction();
    }

    partial void OnConstruction();

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public CCXData(CCXData other) : this() {
      // RepeatedField.Clone clones each message element as well, so editing a Telemetry in the
      // copy leaves the source list unchanged.
      telemetries_ = other.telemetries_.Clone();
      // A sub-message is cloned only when present; a null stays null so the copy keeps the
      // "absent" state that the null checks in writing, sizing and merging depend on.
      battery_ = other.battery_ != null ? other.battery_.Clone() : null;
      vendor_ = other.vendor_ != null ? other.vendor_.Clone() : null;
      lastBeaconTime_ = other.lastBeaconTime_;
      lastBeaconSequenceNumber_ = other.lastBeaconSequenceNumber_;
      // Unknown fields are copied as well, so a clone serialises to the same bytes as its source.
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public CCXData Clone() {
      // Returns a deep copy through the copy constructor; later changes to either message do not
      // show in the other.
      return new CCXData(this);
    }

    /// <summary>Field number for the "telemetries" field.</summary>
    public const int TelemetriesFieldNumber = 1;
    /// <summary>
    /// Tag 10 is field number 1 shifted left by three bits, ORed with wire type 2
    /// (length-delimited), so each Telemetry is written as its own tag, length and body rather than
    /// packed together.
    /// </summary>
    private static readonly pb::FieldCodec<global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.CCXData.Types.Telemetry> _repeated_telemetries_codec
        = pb::FieldCodec.ForMessage(10, global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.CCXData.Types.Telemetry.Parser);
    /// <summary>
    /// Readonly and created with the object, so Telemetries is never null; callers add to or clear
    /// the returned list, since there is no setter to replace it.
    /// </summary>
    private readonly pbc::RepeatedField<global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.CCXData.Types.Telemetry> telemetries_ = new pbc::RepeatedField<global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.CCXData.Types.Telemetry>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.CCXData.Types.Telemetry> Telemetries {
      get { return telemetries_; }
    }

    /// <summary>Field number for the "battery" field.</summary>
    public const int BatteryFieldNumber = 2;
    /// <summary>
    /// Null means the field is absent. Unlike the scalars, a present but empty Battery is still
    /// written, as its tag followed by a zero length.
    /// </summary>
    private global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.CCXData.Types.Battery battery_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.CCXData.Types.Battery Battery {
      get { return battery_; }
      set {
        // Assigning null clears the field, and it will then be left out of the output.
        battery_ = value;
      }
    }

    /// <summary>Field number for the "vendor" field.</summary>
    public const int VendorFieldNumber = 3;
    private global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.CCXData.Types.Vendor vendor_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.CCXData.Types.Vendor Vendor {
      get { return vendor_; }
      set {
        vendor_ = value;
      }
    }

    /// <summary>Field number for the "last_beacon_time" field.</summary>
    public const int LastBeaconTimeFieldNumber = 4;
    /// <summary>
    /// Zero is skipped on output, so a reader cannot tell a zero LastBeaconTime from one that was
    /// never sent.
    /// </summary>
    private long lastBeaconTime_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long LastBeaconTime {
      get { return lastBeaconTime_; }
      set {
        lastBeaconTime_ = value;
      }
    }

    /// <summary>Field number for the "last_beacon_sequence_number" field.</summary>
    public const int LastBeaconSequenceNumberFieldNumber = 5;
    /// <summary>
    /// A negative int32 is written as a sign-extended 64-bit varint, so -1 costs ten bytes plus the
    /// tag byte, whereas small positive values cost one.
    /// </summary>
    private int lastBeaconSequenceNumber_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int LastBeaconSequenceNumber {
      get { return lastBeaconSequenceNumber_; }
      set {
        lastBeaconSequenceNumber_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      // The "as" cast yields null for a null or differently typed argument, and the typed overload
      // returns false for null.
      return Equals(other as CCXData);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(CCXData other) {
      // Null is never equal; the reference check that follows is a shortcut that skips comparing
      // every field of the same object.
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // RepeatedField equality compares elements pairwise in order, so the same telemetries in a
      // different order make the messages unequal.
      if(!telemetries_.Equals(other.telemetries_)) return false;
      // object.Equals treats two nulls as equal and one null as unequal before it calls
      // Battery.Equals, so a missing Battery differs from an empty one.
      if (!object.Equals(Battery, other.Battery)) return false;
      if (!object.Equals(Vendor, other.Vendor)) return false;
      if (LastBeaconTime != other.LastBeaconTime) return false;
      if (LastBeaconSequenceNumber != other.LastBeaconSequenceNumber) return false;
      // Unknown fields take part too: two messages with identical known fields are unequal if only
      // one carried an unrecognised tag.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      // The hash starts at 1 and XORs in each present field's hash. Default-valued fields are
      // skipped, which matches Equals, where an unset field and a zero field also compare alike.
      int hash = 1;
      // The list is hashed even when empty; this keeps the result consistent with RepeatedField
      // equality.
      hash ^= telemetries_.GetHashCode();
      if (battery_ != null) hash ^= Battery.GetHashCode();
      if (vendor_ != null) hash ^= Vendor.GetHashCode();
      if (LastBeaconTime != 0L) hash ^= LastBeaconTime.GetHashCode();
      if (LastBeaconSequenceNumber != 0) hash ^= LastBeaconSequenceNumber.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      // Gives the JSON form of the message, which the DebuggerDisplay attribute on the class shows
      // in the debugger.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // WriteRawMessage passes control back into InternalWriteTo through the IBufferMessage
      // interface.
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Telemetries come first, each preceded by tag 10; an empty list writes no bytes.
      telemetries_.WriteTo(ref output, _repeated_telemetries_codec);
      if (battery_ != null) {
        // Tag 18 is field 2 with wire type 2. WriteMessage writes the length prefix taken from
        // Battery.CalculateSize and then the body.
        output.WriteRawTag(18);
        output.WriteMessage(Battery);
      }
      if (vendor_ != null) {
        // Tag 26 is field 3 with wire type 2, handled the same way as Battery.
        output.WriteRawTag(26);
        output.WriteMessage(Vendor);
      }
      if (LastBeaconTime != 0L) {
        // Tag 32 is field 4 with wire type 0 (varint); a value of 300 becomes two varint bytes
        // after the tag.
        output.WriteRawTag(32);
        output.WriteInt64(LastBeaconTime);
      }
      if (LastBeaconSequenceNumber != 0) {
        // Tag 40 is field 5 with wire type 0.
        output.WriteRawTag(40);
        output.WriteInt32(LastBeaconSequenceNumber);
      }
      if (_unknownFields != null) {
        // Unknown fields are appended after all known ones, so a message re-serialised after
        // parsing may order its fields differently from the input.
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      // Repeats InternalWriteTo's branches one for one; a field added to only one of the two would
      // make the length prefix a parent writes disagree with the bytes actually emitted.
      int size = 0;
      size += telemetries_.CalculateSize(_repeated_telemetries_codec);
      if (battery_ != null) {
        // The 1 is the tag byte: field numbers up to 15 give tags below 128, which fit in one
        // varint byte. A Battery holding only PercentRemaining = 80 has a 2-byte body, plus a
        // 1-byte length prefix and this 1-byte tag, for 4 bytes in total.
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Battery);
      }
      if (vendor_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Vendor);
      }
      if (LastBeaconTime != 0L) {
        // LastBeaconTime = 300 needs two varint bytes (it is at least 128 but below 16384), so
        // this adds 3 including the tag.
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(LastBeaconTime);
      }
      if (LastBeaconSequenceNumber != 0) {
        // Worked size: 5 adds 2 bytes, while -5 adds 11 because of sign extension to ten varint
        // bytes.
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(LastBeaconSequenceNumber);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(CCXData other) {
      // Merging from null is a no-op rather than an error.
      if (other == null) {
        return;
      }
      // Repeated entries are appended, not replaced: merging a message with 2 telemetries into one
      // holding 3 leaves 5.
      telemetries_.Add(other.telemetries_);
      if (other.battery_ != null) {
        // An absent local Battery is first created empty, so the merge below can copy fields into
        // it.
        if (battery_ == null) {
          Battery = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.CCXData.Types.Battery();
        }
        // The sub-message is merged field by field rather than swapped wholesale, so local Battery
        // values survive wherever the other side holds zeros.
        Battery.MergeFrom(other.Battery);
      }
      if (other.vendor_ != null) {
        if (vendor_ == null) {
          Vendor = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.CCXData.Types.Vendor();
        }
        Vendor.MergeFrom(other.Vendor);
      }
      // Only non-zero scalars overwrite, so MergeFrom can never reset a field to zero; a
      // LastBeaconTime of 0 in other leaves the local value in place.
      if (other.LastBeaconTime != 0L) {
        LastBeaconTime = other.LastBeaconTime;
      }
      if (other.LastBeaconSequenceNumber != 0) {
        LastBeaconSequenceNumber = other.LastBeaconSequenceNumber;
      }
      // Unknown fields from both messages are combined instead of one set replacing the other.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // Reading into an existing instance merges rather than clearing: fields missing from the
      // input keep their current values and telemetries are appended.
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of the input, or at the end of a sub-message whose length
      // limit was set by ReadMessage, which ends the loop.
      while ((tag = input.ReadTag()) != 0) {
      // The low three bits hold the wire type, and 4 marks the end of a group; returning here
      // leaves that tag for whichever enclosing reader opened the group.
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      switch(tag) {
          default:
            // Any unexpected tag lands here instead of failing the parse, including a known field
            // number with the wrong wire type, such as field 4 arriving as tag 34
            // (length-delimited).
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            // Each occurrence of tag 10 adds one Telemetry, so entries scattered through the
            // stream all end up in the list in arrival order.
            telemetries_.AddEntriesFrom(ref input, _repeated_telemetries_codec);
            break;
          }
          case 18: {
            // If Battery appears twice on the wire, the second occurrence merges into the first
            // instead of replacing it.
            if (battery_ == null) {
              Battery = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.CCXData.Types.Battery();
            }
            input.ReadMessage(Battery);
            break;
          }
          case 26: {
            // Vendor follows the same create-then-merge rule as Battery.
            if (vendor_ == null) {
              Vendor = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.CCXData.Types.Vendor();
            }
            input.ReadMessage(Vendor);
            break;
          }
          case 32: {
            // For scalars the last occurrence on the wire wins, since each read simply overwrites
            // the property.
            LastBeaconTime = input.ReadInt64();
            break;
          }
          case 40: {
            // Read as a varint; a negative value written as ten bytes comes back as the same
            // negative int.
            LastBeaconSequenceNumber = input.ReadInt32();
            break;
          }
        }
      }
    }

    #region Nested types
    /// <summary>Container for nested types declared in the CCXData message type.</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static partial class Types {
      [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
      public sealed partial class Telemetry : pb::IMessage<Telemetry>
          , pb::IBufferMessage
      {
        /// <summary>
        /// A single shared parser creates empty Telemetry instances for the library to fill, either
        /// on its own or as elements of CCXData.Telemetries.
        /// </summary>
        private static readonly pb::MessageParser<Telemetry> _parser = new pb::MessageParser<Telemetry>(() => new Telemetry());
        private pb::UnknownFieldSet _unknownFields;

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public static pb::MessageParser<Telemetry> Parser { get { return _parser; } }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public static pbr::MessageDescriptor Descriptor {
          // Index 0 is this type's position among the nested types of CCXData's descriptor;
          // Battery uses 1 and Vendor uses 2, so the indices follow the order in which the
          // descriptor lists them.
          get { return global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.CCXData.Descriptor.NestedTypes[0]; }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        pbr::MessageDescriptor pb::IMessage.Descriptor {
          get { return Descriptor; }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public Telemetry() {
          // Runs the same optional partial hook as CCXData's constructor.
          OnConstruction();
        }

        partial void OnConstruction();

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public Telemetry(Telemetry other) : this() {
          // Every field is a value type or an immutable string, so plain assignment already yields
          // an independent copy.
          type_ = other.type_;
          unit_ = other.unit_;
          value_ = other.value_;
          lastReceivedTime_ = other.lastReceivedTime_;
          lastReceivedSeqNum_ = other.lastReceivedSeqNum_;
          // Copying the unknown fields keeps the clone byte-for-byte identical to its source when
          // written.
          _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public Telemetry Clone() {
          return new Telemetry(this);
        }

        /// <summary>Field number for the "type" field.</summary>
        public const int TypeFieldNumber = 1;
        /// <summary>
        /// The initial value is enum member 0, which is also what a reader sees when the field is
        /// missing, so a Temperature telemetry and an untyped one are indistinguishable on the
        /// wire.
        /// </summary>
        private global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.CCXData.Types.Telemetry.Types.CCXTelemetryType type_ = global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.CCXData.Types.Telemetry.Types.CCXTelemetryType.CcxTelemetryTemperature;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.CCXData.Types.Telemetry.Types.CCXTelemetryType Type {
          get { return type_; }
          set {
            type_ = value;
          }
        }

        /// <summary>Field number for the "unit" field.</summary>
        public const int UnitFieldNumber = 2;
        /// <summary>
        /// Starts as an empty string, and the setter refuses null, so the Unit.Length checks
        /// elsewhere never meet a null.
        /// </summary>
        private string unit_ = "";
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public string Unit {
          get { return unit_; }
          set {
            // CheckNotNull throws ArgumentNullException for null; to clear the field, assign an
            // empty string instead.
            unit_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
          }
        }

        /// <summary>Field number for the "value" field.</summary>
        public const int ValueFieldNumber = 3;
        /// <summary>
        /// The reading is carried as text, whatever the telemetry type; this class does not parse
        /// it into a number.
        /// </summary>
        private string value_ = "";
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public string Value {
          get { return value_; }
          set {
            value_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
          }
        }

        /// <summary>Field number for the "last_received_time" field.</summary>
        public const int LastReceivedTimeFieldNumber = 4;
        private long lastReceivedTime_;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public long LastReceivedTime {
          get { return lastReceivedTime_; }
          set {
            lastReceivedTime_ = value;
          }
        }

        /// <summary>Field number for the "last_received_seq_num" field.</summary>
        public const int LastReceivedSeqNumFieldNumber = 5;
        private int lastReceivedSeqNum_;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public int LastReceivedSeqNum {
          get { return lastReceivedSeqNum_; }
          set {
            lastReceivedSeqNum_ = value;
          }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override bool Equals(object other) {
          return Equals(other as Telemetry);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool Equals(Telemetry other) {
          if (ReferenceEquals(other, null)) {
            return false;
          }
          if (ReferenceEquals(other, this)) {
            return true;
          }
          // Enum values compare as plain integers, including values outside the declared members.
          if (Type != other.Type) return false;
          // C# string inequality is ordinal and case-sensitive, so units that differ only in
          // letter case make the messages unequal.
          if (Unit != other.Unit) return false;
          if (Value != other.Value) return false;
          if (LastReceivedTime != other.LastReceivedTime) return false;
          if (LastReceivedSeqNum != other.LastReceivedSeqNum) return false;
          return Equals(_unknownFields, other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override int GetHashCode() {
          int hash = 1;
          // Type is skipped when it is member 0, matching InternalWriteTo, which leaves that value
          // out of the output.
          if (Type != global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.CCXData.Types.Telemetry.Types.CCXTelemetryType.CcxTelemetryTemperature) hash ^= Type.GetHashCode();
          if (Unit.Length != 0) hash ^= Unit.GetHashCode();
          if (Value.Length != 0) hash ^= Value.GetHashCode();
          if (LastReceivedTime != 0L) hash ^= LastReceivedTime.GetHashCode();
          if (LastReceivedSeqNum != 0) hash ^= LastReceivedSeqNum.GetHashCode();
          if (_unknownFields != null) {
            hash ^= _unknownFields.GetHashCode();
          }
          return hash;
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override string ToString() {
          return pb::JsonFormatter.ToDiagnosticString(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void WriteTo(pb::CodedOutputStream output) {
          output.WriteRawMessage(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
          if (Type != global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.CCXData.Types.Telemetry.Types.CCXTelemetryType.CcxTelemetryTemperature) {
            // Tag 8 is field 1 with wire type 0; CcxTelemetryGps (2) is written as the two bytes 8
            // and 2.
            output.WriteRawTag(8);
            output.WriteEnum((int) Type);
          }
          if (Unit.Length != 0) {
            output.WriteRawTag(18);
            // Tag 18 is field 2 with wire type 2; WriteString writes the UTF-8 byte length and
            // then the bytes, so "kg" becomes 18, 2, 'k', 'g'.
            output.WriteString(Unit);
          }
          if (Value.Length != 0) {
            output.WriteRawTag(26);
            // Tag 26 is field 3 with wire type 2, encoded the same way as Unit.
            output.WriteString(Value);
          }
          if (LastReceivedTime != 0L) {
            output.WriteRawTag(32);
            // Tag 32 is field 4 with wire type 0 (varint).
            output.WriteInt64(LastReceivedTime);
          }
          if (LastReceivedSeqNum != 0) {
            output.WriteRawTag(40);
            // Tag 40 is field 5 with wire type 0; these tag numbers are local to Telemetry and
            // mean different fields in Battery.
            output.WriteInt32(LastReceivedSeqNum);
          }
          if (_unknownFields != null) {
            _unknownFields.WriteTo(ref output);
          }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public int CalculateSize() {
          int size = 0;
          if (Type != global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.CCXData.Types.Telemetry.Types.CCXTelemetryType.CcxTelemetryTemperature) {
            // An enum below 128 costs one varint byte, so a Gps type adds 2 bytes including the
            // tag.
            size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) Type);
          }
          if (Unit.Length != 0) {
            // ComputeStringSize counts UTF-8 bytes plus the length prefix, not characters: "kg"
            // adds 1 + 1 + 2 = 4 bytes here, and any non-ASCII character adds more than one byte.
            size += 1 + pb::CodedOutputStream.ComputeStringSize(Unit);
          }
          if (Value.Length != 0) {
            size += 1 + pb::CodedOutputStream.ComputeStringSize(Value);
          }
          if (LastReceivedTime != 0L) {
            size += 1 + pb::CodedOutputStream.ComputeInt64Size(LastReceivedTime);
          }
          if (LastReceivedSeqNum != 0) {
            size += 1 + pb::CodedOutputStream.ComputeInt32Size(LastReceivedSeqNum);
          }
          if (_unknownFields != null) {
            size += _unknownFields.CalculateSize();
          }
          return size;
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void MergeFrom(Telemetry other) {
          if (other == null) {
            return;
          }
          // Because member 0 is treated as unset, a merge can never set Type back to Temperature
          // once it holds another value.
          if (other.Type != global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.CCXData.Types.Telemetry.Types.CCXTelemetryType.CcxTelemetryTemperature) {
            Type = other.Type;
          }
          if (other.Unit.Length != 0) {
            // The whole string is replaced, not appended, and only when the other side's is
            // non-empty.
            Unit = other.Unit;
          }
          if (other.Value.Length != 0) {
            Value = other.Value;
          }
          if (other.LastReceivedTime != 0L) {
            LastReceivedTime = other.LastReceivedTime;
          }
          if (other.LastReceivedSeqNum != 0) {
            LastReceivedSeqNum = other.LastReceivedSeqNum;
          }
          // Unknown fields from both telemetries are kept together.
          _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void MergeFrom(pb::CodedInputStream input) {
          // Parses into this instance, merging with whatever it already holds.
          input.ReadRawMessage(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
          uint tag;
          while ((tag = input.ReadTag()) != 0) {
          if ((tag & 7) == 4) {
            // Abort on any end group tag.
            return;
          }
          switch(tag) {
              default:
                _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                break;
              case 8: {
                // The raw integer is cast without a range check; C# enums accept any int, so an
                // unlisted number such as 42 is kept as is and written back unchanged.
                Type = (global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.CCXData.Types.Telemetry.Types.CCXTelemetryType) input.ReadEnum();
                break;
              }
              case 18: {
                // ReadString decodes UTF-8 into a .NET string.
                Unit = input.ReadString();
                break;
              }
              case 26: {
                // The text is stored exactly as received, with no trimming or conversion.
                Value = input.ReadString();
                break;
              }
              case 32: {
                // Tag 32 here is the varint for field 4.
                LastReceivedTime = input.ReadInt64();
                break;
              }
              case 40: {
                // Tag 40 here is field 5; an earlier occurrence on the wire is overwritten.
                LastReceivedSeqNum = input.ReadInt32();
                break;
              }
            }
          }
        }

        #region Nested types
        /// <summary>Container for nested types declared in the Telemetry message type.</summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public static partial class Types {
          /// <summary>
          /// Member 0 doubles as the unset value in proto3; the OriginalName attributes give the
          /// schema names that reflection and JSON formatting use in place of the C# member names.
          /// </summary>
          public enum CCXTelemetryType {
            [pbr::OriginalName("CCX_TELEMETRY_TEMPERATURE")] CcxTelemetryTemperature = 0,
            [pbr::OriginalName("CCX_TELEMETRY_HUMIDITY")] CcxTelemetryHumidity = 1,
            [pbr::OriginalName("CCX_TELEMETRY_GPS")] CcxTelemetryGps = 2,
            [pbr::OriginalName("CCX_TELEMETRY_MOTION")] CcxTelemetryMotion = 3,
            [pbr::OriginalName("CCX_TELEMETRY_DISTANCE")] CcxTelemetryDistance = 4,
            [pbr::OriginalName("CCX_TELEMETRY_FUEL")] CcxTelemetryFuel = 5,
            [pbr::OriginalName("CCX_TELEMETRY_QUANTITY")] CcxTelemetryQuantity = 6,
            [pbr::OriginalName("CCX_TELEMETRY_PRESSURE")] CcxTelemetryPressure = 7,
            [pbr::OriginalName("CCX_TELEMETRY_STATUS")] CcxTelemetryStatus = 8,
            [pbr::OriginalName("CCX_TELEMETRY_EPC")] CcxTelemetryEpc = 9,
            [pbr::OriginalName("CCX_TELEMETRY_MOTIONPROB")] CcxTelemetryMotionprob = 10,
            /// <summary>
            /// Unknown is an ordinary member with value 11, not the default: a Telemetry whose type
            /// was never sent reads as Temperature, not Unknown.
            /// </summary>
            [pbr::OriginalName("CCX_TELEMETRY_UNKNOWN")] CcxTelemetryUnknown = 11,
          }
        }
        #endregion
      }

      [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
      public sealed partial class Battery : pb::IMessage<Battery>
          , pb::IBufferMessage
      {
        /// <summary>
        /// A single shared parser builds empty Battery instances, including those CCXData creates
        /// during parsing.
        /// </summary>
        private static readonly pb::MessageParser<Battery> _parser = new pb::MessageParser<Battery>(() => new Battery());
        private pb::UnknownFieldSet _unknownFields;

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public static pb::MessageParser<Battery> Parser { get { return _parser; } }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public static pbr::MessageDescriptor Descriptor {
          // Index 1 matches Battery's position among the nested types in CCXData's descriptor.
          get { return global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.CCXData.Descriptor.NestedTypes[1]; }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        pbr::MessageDescriptor pb::IMessage.Descriptor {
          get { return Descriptor; }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public Battery() {
          // Same optional partial construction hook as in the other messages.
          OnConstruction();
        }

        partial void OnConstruction();

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public Battery(Battery other) : this() {
          // All six fields are value types, so assignment gives an independent copy.
          tolerance_ = other.tolerance_;
          percentRemaining_ = other.percentRemaining_;
          daysRemaining_ = other.daysRemaining_;
          age_ = other.age_;
          lastReceivedTime_ = other.lastReceivedTime_;
          lastReceivedSeqNum_ = other.lastReceivedSeqNum_;
          _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public Battery Clone() {
          return new Battery(this);
        }

        /// <summary>Field number for the "tolerance" field.</summary>
        public const int ToleranceFieldNumber = 1;
        /// <summary>
        /// The setters do no range checking, so any int is accepted here and for the fields below,
        /// including a negative value or a PercentRemaining above 100.
        /// </summary>
        private int tolerance_;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public int Tolerance {
          get { return tolerance_; }
          set {
            tolerance_ = value;
          }
        }

        /// <summary>Field number for the "percent_remaining" field.</summary>
        public const int PercentRemainingFieldNumber = 2;
        /// <summary>
        /// Field 2 holds a plain int32 with no clamping; a 0 is not written and cannot be told
        /// apart from an unsent value.
        /// </summary>
        private int percentRemaining_;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public int PercentRemaining {
          get { return percentRemaining_; }
          set {
            percentRemaining_ = value;
          }
        }

        /// <summary>Field number for the "days_remaining" field.</summary>
        public const int DaysRemainingFieldNumber = 3;
        private int daysRemaining_;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public int DaysRemaining {
          get { return daysRemaining_; }
          set {
            daysRemaining_ = value;
          }
        }

        /// <summary>Field number for the "age" field.</summary>
        public const int AgeFieldNumber = 4;
        /// <summary>
        /// Age is 64-bit, unlike the three int32 fields before it, and it sizes and writes with the
        /// Int64 methods.
        /// </summary>
        private long age_;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public long Age {
          get { return age_; }
          set {
            age_ = value;
          }
        }

        /// <summary>Field number for the "last_received_time" field.</summary>
        public const int LastReceivedTimeFieldNumber = 5;
        /// <summary>
        /// Field 5 in Battery, whereas the same name is field 4 in Telemetry and Vendor, so the
        /// tags differ between the messages.
        /// </summary>
        private long lastReceivedTime_;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public long LastReceivedTime {
          get { return lastReceivedTime_; }
          set {
            lastReceivedTime_ = value;
          }
        }

        /// <summary>Field number for the "last_received_seq_num" field.</summary>
        public const int LastReceivedSeqNumFieldNumber = 6;
        /// <summary>
        /// Field 6 is the highest field number in this file and still gives a one-byte tag (48).
        /// </summary>
        private int lastReceivedSeqNum_;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public int LastReceivedSeqNum {
          get { return lastReceivedSeqNum_; }
          set {
            lastReceivedSeqNum_ = value;
          }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override bool Equals(object other) {
          return Equals(other as Battery);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool Equals(Battery other) {
          if (ReferenceEquals(other, null)) {
            return false;
          }
          if (ReferenceEquals(other, this)) {
            return true;
          }
          // All six fields are compared directly, so an unset field and an explicit zero compare
          // alike.
          if (Tolerance != other.Tolerance) return false;
          if (PercentRemaining != other.PercentRemaining) return false;
          if (DaysRemaining != other.DaysRemaining) return false;
          if (Age != other.Age) return false;
          if (LastReceivedTime != other.LastReceivedTime) return false;
          if (LastReceivedSeqNum != other.LastReceivedSeqNum) return false;
          return Equals(_unknownFields, other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override int GetHashCode() {
          // The hash XORs only non-zero fields onto 1, so an empty Battery hashes to 1 unless it
          // carried unknown fields.
          int hash = 1;
          if (Tolerance != 0) hash ^= Tolerance.GetHashCode();
          if (PercentRemaining != 0) hash ^= PercentRemaining.GetHashCode();
          if (DaysRemaining != 0) hash ^= DaysRemaining.GetHashCode();
          if (Age != 0L) hash ^= Age.GetHashCode();
          if (LastReceivedTime != 0L) hash ^= LastReceivedTime.GetHashCode();
          if (LastReceivedSeqNum != 0) hash ^= LastReceivedSeqNum.GetHashCode();
          if (_unknownFields != null) {
            hash ^= _unknownFields.GetHashCode();
          }
          return hash;
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override string ToString() {
          return pb::JsonFormatter.ToDiagnosticString(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void WriteTo(pb::CodedOutputStream output) {
          output.WriteRawMessage(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
          if (Tolerance != 0) {
            // Tag 8 is field 1 with wire type 0 (varint).
            output.WriteRawTag(8);
            output.WriteInt32(Tolerance);
          }
          if (PercentRemaining != 0) {
            // Tag 16 is field 2 with wire type 0; PercentRemaining 75 is written as the bytes 16
            // and 75.
            output.WriteRawTag(16);
            output.WriteInt32(PercentRemaining);
          }
          if (DaysRemaining != 0) {
            // Tag 24 is field 3 with wire type 0.
            output.WriteRawTag(24);
            output.WriteInt32(DaysRemaining);
          }
          if (Age != 0L) {
            // Tag 32 is field 4 with wire type 0, written as a 64-bit varint.
            output.WriteRawTag(32);
            output.WriteInt64(Age);
          }
          if (LastReceivedTime != 0L) {
            // Tag 40 is field 5 here; in Telemetry and Vendor the same tag carries
            // LastReceivedSeqNum, because tags only have meaning within their own message.
            output.WriteRawTag(40);
            output.WriteInt64(LastReceivedTime);
          }
          if (LastReceivedSeqNum != 0) {
            // Tag 48 is field 6 with wire type 0.
            output.WriteRawTag(48);
            output.WriteInt32(LastReceivedSeqNum);
          }
          if (_unknownFields != null) {
            _unknownFields.WriteTo(ref output);
          }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public int CalculateSize() {
          // Must mirror InternalWriteTo exactly, because CCXData uses this total as Battery's
          // length prefix.
          int size = 0;
          if (Tolerance != 0) {
            // Tolerance 5 adds 2 bytes (tag plus one varint byte); Tolerance -5 adds 11.
            size += 1 + pb::CodedOutputStream.ComputeInt32Size(Tolerance);
          }
          if (PercentRemaining != 0) {
            size += 1 + pb::CodedOutputStream.ComputeInt32Size(PercentRemaining);
          }
          if (DaysRemaining != 0) {
            size += 1 + pb::CodedOutputStream.ComputeInt32Size(DaysRemaining);
          }
          if (Age != 0L) {
            // An Age of 100000 needs three varint bytes (at least 16384 and below 2097152), so it
            // adds 4 with the tag.
            size += 1 + pb::CodedOutputStream.ComputeInt64Size(Age);
          }
          if (LastReceivedTime != 0L) {
            size += 1 + pb::CodedOutputStream.ComputeInt64Size(LastReceivedTime);
          }
          if (LastReceivedSeqNum != 0) {
            size += 1 + pb::CodedOutputStream.ComputeInt32Size(LastReceivedSeqNum);
          }
          if (_unknownFields != null) {
            size += _unknownFields.CalculateSize();
          }
          return size;
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void MergeFrom(Battery other) {
          if (other == null) {
            return;
          }
          // A zero in the other Battery never overwrites: a battery reporting 0 percent merged
          // over one holding 40 leaves 40.
          if (other.Tolerance != 0) {
            Tolerance = other.Tolerance;
          }
          if (other.PercentRemaining != 0) {
            PercentRemaining = other.PercentRemaining;
          }
          if (other.DaysRemaining != 0) {
            DaysRemaining = other.DaysRemaining;
          }
          if (other.Age != 0L) {
            Age = other.Age;
          }
          if (other.LastReceivedTime != 0L) {
            LastReceivedTime = other.LastReceivedTime;
          }
          if (other.LastReceivedSeqNum != 0) {
            LastReceivedSeqNum = other.LastReceivedSeqNum;
          }
          // Keeps unknown fields from both sides.
          _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void MergeFrom(pb::CodedInputStream input) {
          // Parses into this instance; fields absent from the input keep their current values.
          input.ReadRawMessage(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
          uint tag;
          while ((tag = input.ReadTag()) != 0) {
          if ((tag & 7) == 4) {
            // Abort on any end group tag.
            return;
          }
          // The tags match those written by InternalWriteTo; a tag that matches none goes to the
          // default branch and is kept as an unknown field.
          switch(tag) {
              default:
                _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                break;
              case 8: {
                // Tag 8 is read as a varint into Tolerance.
                Tolerance = input.ReadInt32();
                break;
              }
              case 16: {
                // Tag 16 is field 2.
                PercentRemaining = input.ReadInt32();
                break;
              }
              case 24: {
                // Tag 24 is field 3.
                DaysRemaining = input.ReadInt32();
                break;
              }
              case 32: {
                // Tag 32 is field 4, read as a 64-bit varint.
                Age = input.ReadInt64();
                break;
              }
              case 40: {
                // Tag 40 is field 5 in Battery.
                LastReceivedTime = input.ReadInt64();
                break;
              }
              case 48: {
                // Tag 48 is field 6; as with every scalar, the last occurrence wins.
                LastReceivedSeqNum = input.ReadInt32();
                break;
              }
            }
          }
        }

      }

      [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
      public sealed partial class Vendor : pb::IMessage<Vendor>
          , pb::IBufferMessage
      {
        /// <summary>
        /// A single shared parser creates empty Vendor instances for the library to fill.
        /// </summary>
        private static readonly pb::MessageParser<Vendor> _parser = new pb::MessageParser<Vendor>(() => new Vendor());
        private pb::UnknownFieldSet _unknownFields;

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public static pb::MessageParser<Vendor> Parser { get { return _parser; } }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public static pbr::MessageDescriptor Descriptor {
          // Index 2 matches Vendor's position among the nested types in CCXData's descriptor.
          get { return global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.CCXData.Descriptor.NestedTypes[2]; }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        pbr::MessageDescriptor pb::IMessage.Descriptor {
          get { return Descriptor; }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public Vendor() {
          // Same optional partial construction hook as in the other messages.
          OnConstruction();
        }

        partial void OnConstruction();

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public Vendor(Vendor other) : this() {
          id_ = other.id_;
          elementId_ = other.elementId_;
          // ByteString is immutable, so sharing the same instance between the copy and the source
          // is a full copy in effect.
          data_ = other.data_;
          lastReceivedTime_ = other.lastReceivedTime_;
          lastReceivedSeqNum_ = other.lastReceivedSeqNum_;
          _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public Vendor Clone() {
          return new Vendor(this);
        }

        /// <summary>Field number for the "id" field.</summary>
        public const int IdFieldNumber = 1;
        /// <summary>
        /// Zero is not written, so Id 0 reads back the same as an absent Id.
        /// </summary>
        private int id_;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public int Id {
          get { return id_; }
          set {
            id_ = value;
          }
        }

        /// <summary>Field number for the "element_id" field.</summary>
        public const int ElementIdFieldNumber = 2;
        private int elementId_;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public int ElementId {
          get { return elementId_; }
          set {
            elementId_ = value;
          }
        }

        /// <summary>Field number for the "data" field.</summary>
        public const int DataFieldNumber = 3;
        /// <summary>
        /// Starts as ByteString.Empty rather than null, so the Data.Length checks below are always
        /// valid.
        /// </summary>
        private pb::ByteString data_ = pb::ByteString.Empty;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public pb::ByteString Data {
          get { return data_; }
          set {
            // A null assignment throws ArgumentNullException; assign ByteString.Empty to clear the
            // field.
            data_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
          }
        }

        /// <summary>Field number for the "last_received_time" field.</summary>
        public const int LastReceivedTimeFieldNumber = 4;
        private long lastReceivedTime_;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public long LastReceivedTime {
          get { return lastReceivedTime_; }
          set {
            lastReceivedTime_ = value;
          }
        }

        /// <summary>Field number for the "last_received_seq_num" field.</summary>
        public const int LastReceivedSeqNumFieldNumber = 5;
        private int lastReceivedSeqNum_;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public int LastReceivedSeqNum {
          get { return lastReceivedSeqNum_; }
          set {
            lastReceivedSeqNum_ = value;
          }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override bool Equals(object other) {
          return Equals(other as Vendor);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool Equals(Vendor other) {
          if (ReferenceEquals(other, null)) {
            return false;
          }
          if (ReferenceEquals(other, this)) {
            return true;
          }
          if (Id != other.Id) return false;
          if (ElementId != other.ElementId) return false;
          // ByteString equality compares the byte contents, not the references.
          if (Data != other.Data) return false;
          if (LastReceivedTime != other.LastReceivedTime) return false;
          if (LastReceivedSeqNum != other.LastReceivedSeqNum) return false;
          return Equals(_unknownFields, other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override int GetHashCode() {
          int hash = 1;
          if (Id != 0) hash ^= Id.GetHashCode();
          if (ElementId != 0) hash ^= ElementId.GetHashCode();
          // Empty Data is skipped, consistent with how it is written and merged.
          if (Data.Length != 0) hash ^= Data.GetHashCode();
          if (LastReceivedTime != 0L) hash ^= LastReceivedTime.GetHashCode();
          if (LastReceivedSeqNum != 0) hash ^= LastReceivedSeqNum.GetHashCode();
          if (_unknownFields != null) {
            hash ^= _unknownFields.GetHashCode();
          }
          return hash;
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override string ToString() {
          return pb::JsonFormatter.ToDiagnosticString(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void WriteTo(pb::CodedOutputStream output) {
          output.WriteRawMessage(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
          if (Id != 0) {
            output.WriteRawTag(8);
            // Tag 8 is field 1 with wire type 0.
            output.WriteInt32(Id);
          }
          if (ElementId != 0) {
            output.WriteRawTag(16);
            // Tag 16 is field 2 with wire type 0.
            output.WriteInt32(ElementId);
          }
          if (Data.Length != 0) {
            output.WriteRawTag(26);
            // Tag 26 is field 3 with wire type 2; WriteBytes writes the length and then the raw
            // bytes, so 3 bytes of data take 5 bytes including tag and length.
            output.WriteBytes(Data);
          }
          if (LastReceivedTime != 0L) {
            output.WriteRawTag(32);
            // Tag 32 is field 4 with wire type 0.
            output.WriteInt64(LastReceivedTime);
          }
          if (LastReceivedSeqNum != 0) {
            output.WriteRawTag(40);
            // Tag 40 is field 5 with wire type 0.
            output.WriteInt32(LastReceivedSeqNum);
          }
          if (_unknownFields != null) {
            _unknownFields.WriteTo(ref output);
          }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public int CalculateSize() {
          int size = 0;
          if (Id != 0) {
            size += 1 + pb::CodedOutputStream.ComputeInt32Size(Id);
          }
          if (ElementId != 0) {
            size += 1 + pb::CodedOutputStream.ComputeInt32Size(ElementId);
          }
          if (Data.Length != 0) {
            // ComputeBytesSize adds the varint length prefix: 200 bytes of data need a 2-byte
            // prefix, so with the tag this adds 203.
            size += 1 + pb::CodedOutputStream.ComputeBytesSize(Data);
          }
          if (LastReceivedTime != 0L) {
            size += 1 + pb::CodedOutputStream.ComputeInt64Size(LastReceivedTime);
          }
          if (LastReceivedSeqNum != 0) {
            size += 1 + pb::CodedOutputStream.ComputeInt32Size(LastReceivedSeqNum);
          }
          if (_unknownFields != null) {
            size += _unknownFields.CalculateSize();
          }
          return size;
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void MergeFrom(Vendor other) {
          if (other == null) {
            return;
          }
          if (other.Id != 0) {
            Id = other.Id;
          }
          if (other.ElementId != 0) {
            ElementId = other.ElementId;
          }
          if (other.Data.Length != 0) {
            // Non-empty Data replaces the local value as a whole; the two byte strings are not
            // concatenated.
            Data = other.Data;
          }
          if (other.LastReceivedTime != 0L) {
            LastReceivedTime = other.LastReceivedTime;
          }
          if (other.LastReceivedSeqNum != 0) {
            LastReceivedSeqNum = other.LastReceivedSeqNum;
          }
          // Unknown fields from both vendors are combined.
          _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void MergeFrom(pb::CodedInputStream input) {
          // Parses into this instance, merging with whatever it already holds.
          input.ReadRawMessage(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
          uint tag;
          while ((tag = input.ReadTag()) != 0) {
          if ((tag & 7) == 4) {
            // Abort on any end group tag.
            return;
          }
          // A known field number sent with another wire type matches no case and goes to the
          // unknown set.
          switch(tag) {
              default:
                _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                break;
              case 8: {
                // Tag 8 is read as a varint into Id.
                Id = input.ReadInt32();
                break;
              }
              case 16: {
                // Tag 16 is field 2.
                ElementId = input.ReadInt32();
                break;
              }
              case 26: {
                // ReadBytes reads the length prefix and then that many bytes into a new
                // ByteString.
                Data = input.ReadBytes();
                break;
              }
              case 32: {
                // Tag 32 is field 4, read as a 64-bit varint.
                LastReceivedTime = input.ReadInt64();
                break;
              }
              case 40: {
                // Tag 40 is field 5; the last occurrence on the wire wins.
                LastReceivedSeqNum = input.ReadInt32();
                break;
              }
            }
          }
        }

      }

    }
    #endregion

  }

  #endregion

}

#endregion Designer generated code
