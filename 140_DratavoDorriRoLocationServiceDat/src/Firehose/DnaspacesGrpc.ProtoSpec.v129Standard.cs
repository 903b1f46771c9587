/*
 * Defines the protocol buffer message classes for a network telemetry record and its nested parts,
 * built on Google.Protobuf. A NetworkTelemetry holds an optional NetworkHealth, a repeated list of
 * NetworkPerformance entries and an optional Location, and NetworkHealth holds repeated
 * NetworkAvailability and APTelemetry entries typed by the APTelemetryType enum. Bytes come in
 * through each class's static Parser or MergeFrom(CodedInputStream), which end in
 * InternalMergeFrom's tag loop, and go out through WriteTo, which ends in InternalWriteTo;
 * CalculateSize gives the same byte count in advance. Scalar fields that hold their default (zero,
 * the empty string or None) are not written, hashed or merged, so an explicit zero cannot be told
 * apart from an unset field. Tags that a class does not recognize are kept in its _unknownFields
 * and are written back, compared and cloned along with the known fields.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose {

  #region Messages
  /// <summary>
  ///
  /// Network Performance Telemetry of the network device from which
  /// other subscribed entities can infer the overall state of the network
  ///
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class NetworkTelemetry : pb::IMessage<NetworkTelemetry>
      , pb::IBufferMessage
  {
    /// <summary>
    /// One parser instance per class, shared by all callers. Its factory supplies a fresh empty
    /// message for each parse, and the incoming bytes are then merged into that message.
    /// </summary>
    private static readonly pb::MessageParser<NetworkTelemetry> _parser = new pb::MessageParser<NetworkTelemetry>(() => new NetworkTelemetry());
    /// <summary>
    /// Holds every field read from the wire whose tag matched no case in InternalMergeFrom. It
    /// stays null until the first such field arrives, and each null check on it below depends on
    /// that.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;
    /// <summary>
    /// Entry point for turning raw bytes into a NetworkTelemetry: the parser builds an empty
    /// instance and runs it through the merge path below.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<NetworkTelemetry> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Looks the schema up by position 33 in the top-level message list of the file's reflection
      // descriptor, so this position and the order of messages in that descriptor are tied
      // together.
      get { return DnaspacesGrpcProtoSpecV129StandardReflection.Descriptor.MessageTypes[33]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      // Lets code that holds only an IMessage reach the same static descriptor, which
      // reflection-based tools such as the JSON formatter used by ToString rely on.
      get { return Descriptor; }
    }

    /// <summary>
    /// Leaves both sub-messages null and the performance list empty, so a new instance serializes
    /// to zero bytes until something is set.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public NetworkTelemetry() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public NetworkTelemetry(NetworkTelemetry other) : this() {
      // Copies the sub-messages with Clone rather than by reference, so changing the copy's
      // NetworkHealth or Location leaves the original untouched; a null sub-message stays null in
      // the copy.
      networkHealth_ = other.networkHealth_ != null ? other.networkHealth_.Clone() : null;
      // The list is never null, so no check is needed. Cloning it gives the copy its own list, and
      // adding or removing entries on one instance does not show up on the other.
      networkPerformance_ = other.networkPerformance_.Clone();
      location_ = other.location_ != null ? other.location_.Clone() : null;
      // Unrecognized fields travel with the copy, so it writes them out again just as the source
      // would.
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public NetworkTelemetry Clone() {
      // Deep copy through the copy constructor; take one before changing a message that other code
      // still holds.
      return new NetworkTelemetry(this);
    }

    /// <summary>Field number for the "network_health" field.</summary>
    public const int NetworkHealthFieldNumber = 1;
    /// <summary>
    /// Null stands for "field absent": InternalWriteTo, CalculateSize and GetHashCode skip it, and
    /// MergeFrom creates an instance only when the other side has one.
    /// </summary>
    private global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.NetworkTelemetry.Types.NetworkHealth networkHealth_;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.NetworkTelemetry.Types.NetworkHealth NetworkHealth {
      // Returns the stored instance itself, so changes made through the returned object change
      // this message.
      get { return networkHealth_; }
      set {
        // No check is made here, so assigning null is allowed and simply clears the field; Band
        // further down rejects null instead.
        networkHealth_ = value;
      }
    }

    /// <summary>Field number for the "network_performance" field.</summary>
    public const int NetworkPerformanceFieldNumber = 2;
    /// <summary>
    /// The codec fixes the tag used for each list entry. 18 is field number 2 shifted left by three
    /// bits (16) plus wire type 2 for length-delimited data, which matches case 18 in
    /// InternalMergeFrom.
    /// </summary>
    private static readonly pb::FieldCodec<global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.NetworkTelemetry.Types.NetworkPerformance> _repeated_networkPerformance_codec
        = pb::FieldCodec.ForMessage(18, global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.NetworkTelemetry.Types.NetworkPerformance.Parser);
    /// <summary>
    /// Readonly and created once, so the list is never null and never replaced. Clone copies it and
    /// MergeFrom and parsing append to it, but nothing in this class empties it.
    /// </summary>
    private readonly pbc::RepeatedField<global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.NetworkTelemetry.Types.NetworkPerformance> networkPerformance_ = new pbc::RepeatedField<global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.NetworkTelemetry.Types.NetworkPerformance>();

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.NetworkTelemetry.Types.NetworkPerformance> NetworkPerformance {
      // Returns the live list, not a copy, so callers add entries by changing it; the property has
      // no setter.
      get { return networkPerformance_; }
    }

    /// <summary>Field number for the "location" field.</summary>
    public const int LocationFieldNumber = 3;
    /// <summary>
    /// Holds the Location message declared elsewhere in this namespace. Null means absent, and it
    /// is handled the same way as networkHealth_.
    /// </summary>
    private global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.Location location_;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.Location Location {
      get { return location_; }
      set {
        location_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      // A non-NetworkTelemetry argument becomes null through the as-cast, and the typed overload
      // answers null with false.
      return Equals(other as NetworkTelemetry);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(NetworkTelemetry other) {
      // Comparing against null gives false rather than throwing, so callers need no guard.
      if (ReferenceEquals(other, null)) {
        return false;
      }
      // Same instance is equal without comparing fields, which skips the walk over the list.
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // object.Equals treats two nulls as equal and one null as unequal before it falls through to
      // the sub-message's own Equals, so an absent NetworkHealth and an empty present one are not
      // equal here.
      if (!object.Equals(NetworkHealth, other.NetworkHealth)) return false;
      // The list comparison checks the order of entries as well as their content, so the same
      // entries in another order make the messages unequal.
      if(!networkPerformance_.Equals(other.networkPerformance_)) return false;
      if (!object.Equals(Location, other.Location)) return false;
      // Unrecognized fields take part in equality as well, so two messages with identical known
      // fields but different extra data from the wire compare unequal.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      // Starts from 1 and XORs in the hash of each present field. Absent sub-messages and a null
      // unknown set are skipped, which mirrors Equals so that equal messages hash alike.
      int hash = 1;
      if (networkHealth_ != null) hash ^= NetworkHealth.GetHashCode();
      // The list's hash is added unconditionally because the list always exists, even when it is
      // empty.
      hash ^= networkPerformance_.GetHashCode();
      if (location_ != null) hash ^= Location.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      // Produces a JSON rendering of the fields, which the DebuggerDisplay attribute on the class
      // also shows.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // The stream calls back into InternalWriteTo through IBufferMessage, so the per-field
      // writing logic lives in one place.
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Fields are written in field-number order: health (1), then performance entries (2), then
      // location (3).
      if (networkHealth_ != null) {
        // Tag byte 10 is field 1 shifted left by three (8) plus wire type 2. WriteMessage then
        // writes the sub-message's length followed by its body.
        output.WriteRawTag(10);
        output.WriteMessage(NetworkHealth);
      }
      // The codec gives each entry its own tag 18 and length prefix; an empty list writes nothing
      // at all.
      networkPerformance_.WriteTo(ref output, _repeated_networkPerformance_codec);
      if (location_ != null) {
        // Tag 26 is field 3 (24) plus wire type 2, the same length-delimited form used for field
        // 1.
        output.WriteRawTag(26);
        output.WriteMessage(Location);
      }
      if (_unknownFields != null) {
        // Unrecognized fields go out last, after all known fields, so a message that is parsed and
        // written again keeps them, though they may move to the end.
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      // Has to match InternalWriteTo byte for byte, because the nested messages' CalculateSize
      // results feed the length prefixes computed by ComputeMessageSize.
      int size = 0;
      if (networkHealth_ != null) {
        // The leading 1 is the tag byte, since every tag in this class is below 128 and fits in
        // one varint byte. ComputeMessageSize adds the length prefix to the body size, so a
        // NetworkHealth with a 5-byte body adds 1 + 1 + 5 = 7.
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(NetworkHealth);
      }
      // The codec adds tag, length prefix and body for every entry; an empty list adds 0.
      size += networkPerformance_.CalculateSize(_repeated_networkPerformance_codec);
      if (location_ != null) {
        // Same sizing rule as the health field: one tag byte plus the prefixed Location body.
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Location);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(NetworkTelemetry other) {
      // Merging from null changes nothing and does not throw.
      if (other == null) {
        return;
      }
      // Sub-messages are merged field by field instead of being replaced. An empty instance is
      // created if needed and the other side's set fields are layered on top, so fields set only
      // on this side survive.
      if (other.networkHealth_ != null) {
        if (networkHealth_ == null) {
          NetworkHealth = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.NetworkTelemetry.Types.NetworkHealth();
        }
        NetworkHealth.MergeFrom(other.NetworkHealth);
      }
      // Entries are appended, not replaced: merging a message with 3 performance entries into one
      // with 2 leaves 5, and merging the same source twice duplicates its entries.
      networkPerformance_.Add(other.networkPerformance_);
      // Location follows the same create-then-merge rule as NetworkHealth.
      if (other.location_ != null) {
        if (location_ == null) {
          Location = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.Location();
        }
        Location.MergeFrom(other.Location);
      }
      // The returned set combines both sides' unrecognized fields, and it stays null when both
      // sides have none.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // Adds to whatever the message already holds instead of clearing it first, so reading into a
      // reused instance mixes old and new data.
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag yields 0 once the current message's bytes are used up, and that ends the loop.
      while ((tag = input.ReadTag()) != 0) {
      // The low three bits of a tag are its wire type. Type 4 marks the end of a group, and
      // control then returns to whatever code opened that group.
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      // Cases match the full tag, field number and wire type together, not the field number alone.
      switch(tag) {
          default:
            // Any tag not matched below lands here. That includes a known field number sent with
            // an unexpected wire type: field 1 sent as a varint arrives as tag 8, not 10, and is
            // kept as unknown data instead of failing the parse.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            // A second occurrence of field 1 in the input merges into the instance created by the
            // first instead of replacing it.
            if (networkHealth_ == null) {
              NetworkHealth = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.NetworkTelemetry.Types.NetworkHealth();
            }
            // ReadMessage reads the length prefix and limits the nested parse to that many bytes,
            // then continues this loop after them.
            input.ReadMessage(NetworkHealth);
            break;
          }
          case 18: {
            // Each occurrence of tag 18 parses one entry and appends it to the list.
            networkPerformance_.AddEntriesFrom(ref input, _repeated_networkPerformance_codec);
            break;
          }
          case 26: {
            if (location_ == null) {
              Location = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.Location();
            }
            // Field 3 follows the same create-then-merge rule as field 1, so repeated occurrences
            // combine.
            input.ReadMessage(Location);
            break;
          }
        }
      }
    }
    #region Nested types
    /// <summary>Container for nested types declared in the NetworkTelemetry message type.</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static class Types {
      /// <summary>
      ///
      /// Network Health Telemetry of the network device from which
      /// other subscribed entities can infer the overall online/offline state of the network 
      ///
      /// </summary>
      [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
      public sealed class NetworkHealth : pb::IMessage<NetworkHealth>
          , pb::IBufferMessage
      {
        /// <summary>
        /// Parser for standalone NetworkHealth bytes. When NetworkHealth is nested in
        /// NetworkTelemetry, the outer loop reads into an existing instance through ReadMessage
        /// instead.
        /// </summary>
        private static readonly pb::MessageParser<NetworkHealth> _parser = new pb::MessageParser<NetworkHealth>(() => new NetworkHealth());
        private pb::UnknownFieldSet _unknownFields;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public static pb::MessageParser<NetworkHealth> Parser { get { return _parser; } }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public static pbr::MessageDescriptor Descriptor {
          // Found as the first nested type under NetworkTelemetry's descriptor rather than in the
          // file's top-level list.
          get { return global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.NetworkTelemetry.Descriptor.NestedTypes[0]; }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        pbr::MessageDescriptor pb::IMessage.Descriptor {
          get { return Descriptor; }
        }

        /// <summary>
        /// Both lists start empty, so an unpopulated NetworkHealth writes zero bytes; inside
        /// NetworkTelemetry it still costs a tag and a zero length prefix once assigned.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public NetworkHealth() {
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public NetworkHealth(NetworkHealth other) : this() {
          // Both lists are cloned, so the copy owns separate lists.
          networkAvailability_ = other.networkAvailability_.Clone();
          apTelemetries_ = other.apTelemetries_.Clone();
          _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public NetworkHealth Clone() {
          // Used by the enclosing message's copy constructor, so cloning NetworkTelemetry copies
          // this level as well.
          return new NetworkHealth(this);
        }

        /// <summary>Field number for the "network_availability" field.</summary>
        public const int NetworkAvailabilityFieldNumber = 1;
        /// <summary>
        /// Entries of field 1 use tag 10: field number 1 shifted left by three plus wire type 2.
        /// </summary>
        private static readonly pb::FieldCodec<global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.NetworkTelemetry.Types.NetworkHealth.Types.NetworkAvailability> _repeated_networkAvailability_codec
            = pb::FieldCodec.ForMessage(10, global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.NetworkTelemetry.Types.NetworkHealth.Types.NetworkAvailability.Parser);
        /// <summary>
        /// Like every list in this document, it is created once and never replaced, and readers and
        /// writers share this instance through the property.
        /// </summary>
        private readonly pbc::RepeatedField<global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.NetworkTelemetry.Types.NetworkHealth.Types.NetworkAvailability> networkAvailability_ = new pbc::RepeatedField<global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.NetworkTelemetry.Types.NetworkHealth.Types.NetworkAvailability>();

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public pbc::RepeatedField<global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.NetworkTelemetry.Types.NetworkHealth.Types.NetworkAvailability> NetworkAvailability {
          get { return networkAvailability_; }
        }

        /// <summary>Field number for the "ap_telemetries" field.</summary>
        public const int ApTelemetriesFieldNumber = 2;
        /// <summary>
        /// Field 2 entries use tag 18, which is field 2 shifted (16) plus wire type 2.
        /// </summary>
        private static readonly pb::FieldCodec<global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.NetworkTelemetry.Types.NetworkHealth.Types.APTelemetry> _repeated_apTelemetries_codec
            = pb::FieldCodec.ForMessage(18, global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.NetworkTelemetry.Types.NetworkHealth.Types.APTelemetry.Parser);
        private readonly pbc::RepeatedField<global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.NetworkTelemetry.Types.NetworkHealth.Types.APTelemetry> apTelemetries_ = new pbc::RepeatedField<global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.NetworkTelemetry.Types.NetworkHealth.Types.APTelemetry>();

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public pbc::RepeatedField<global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.NetworkTelemetry.Types.NetworkHealth.Types.APTelemetry> ApTelemetries {
          // Live list with no setter; callers fill it in place.
          get { return apTelemetries_; }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override bool Equals(object other) {
          return Equals(other as NetworkHealth);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool Equals(NetworkHealth other) {
          if (ReferenceEquals(other, null)) {
            return false;
          }
          if (ReferenceEquals(other, this)) {
            return true;
          }
          // Each list must match the other's in length, order and contents.
          if(!networkAvailability_.Equals(other.networkAvailability_)) return false;
          if(!apTelemetries_.Equals(other.apTelemetries_)) return false;
          // Extra unrecognized data alone is enough to make two otherwise equal instances differ.
          return Equals(_unknownFields, other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override int GetHashCode() {
          int hash = 1;
          // Both list hashes are always included, so an empty list still contributes its own hash.
          hash ^= networkAvailability_.GetHashCode();
          hash ^= apTelemetries_.GetHashCode();
          if (_unknownFields != null) {
            hash ^= _unknownFields.GetHashCode();
          }
          return hash;
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override string ToString() {
          return pb::JsonFormatter.ToDiagnosticString(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void WriteTo(pb::CodedOutputStream output) {
          // Same delegation as in NetworkTelemetry: the stream calls back into InternalWriteTo.
          output.WriteRawMessage(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
          // Writes all availability entries before any AP entries, following field-number order;
          // an empty list emits nothing.
          networkAvailability_.WriteTo(ref output, _repeated_networkAvailability_codec);
          apTelemetries_.WriteTo(ref output, _repeated_apTelemetries_codec);
          if (_unknownFields != null) {
            _unknownFields.WriteTo(ref output);
          }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public int CalculateSize() {
          // No fixed-size fields here, so the total is just the two lists plus any unknown data.
          int size = 0;
          size += networkAvailability_.CalculateSize(_repeated_networkAvailability_codec);
          size += apTelemetries_.CalculateSize(_repeated_apTelemetries_codec);
          if (_unknownFields != null) {
            size += _unknownFields.CalculateSize();
          }
          return size;
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void MergeFrom(NetworkHealth other) {
          if (other == null) {
            return;
          }
          // Appends to both lists, so entry counts add up: 1 availability entry merged into 2
          // gives 3.
          networkAvailability_.Add(other.networkAvailability_);
          apTelemetries_.Add(other.apTelemetries_);
          // Unknown data from both sides is kept after the merge.
          _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void MergeFrom(pb::CodedInputStream input) {
          // Reads into the current instance and appends to the existing lists rather than starting
          // from empty ones.
          input.ReadRawMessage(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
          uint tag;
          while ((tag = input.ReadTag()) != 0) {
          if ((tag & 7) == 4) {
            // Abort on any end group tag.
            return;
          }
          // Only tags 10 and 18 are claimed by this class; everything else is preserved through
          // the default branch.
          switch(tag) {
              default:
                _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                break;
              case 10: {
                // Tag 10 entries go to the availability list and tag 18 entries to the AP list,
                // one entry per occurrence.
                networkAvailability_.AddEntriesFrom(ref input, _repeated_networkAvailability_codec);
                break;
              }
              case 18: {
                apTelemetries_.AddEntriesFrom(ref input, _repeated_apTelemetries_codec);
                break;
              }
            }
          }
        }

        #region Nested types
        /// <summary>Container for nested types declared in the NetworkHealth message type.</summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public static class Types {
          /// <summary>
          /// Kinds of AP measurement carried by APTelemetry. None = 0 is the default, so an
          /// APTelemetry left at None leaves the field off the wire, and the OriginalName
          /// attributes keep the schema names for the JSON formatter.
          /// </summary>
          public enum APTelemetryType {
            [pbr::OriginalName("NONE")] None = 0,
            [pbr::OriginalName("CLIENTS_PER_AP")] ClientsPerAp = 1,
            [pbr::OriginalName("SNR")] Snr = 2,
            [pbr::OriginalName("CHANNEL_UTILIZATION")] ChannelUtilization = 3,
            [pbr::OriginalName("RSSI")] Rssi = 4,
          }

          [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
          public sealed class NetworkAvailability : pb::IMessage<NetworkAvailability>
              , pb::IBufferMessage
          {
            /// <summary>
            /// Parser for standalone NetworkAvailability bytes; inside NetworkHealth, entries are
            /// created through the codec that uses this parser.
            /// </summary>
            private static readonly pb::MessageParser<NetworkAvailability> _parser = new pb::MessageParser<NetworkAvailability>(() => new NetworkAvailability());
            private pb::UnknownFieldSet _unknownFields;
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
            public static pb::MessageParser<NetworkAvailability> Parser { get { return _parser; } }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
            public static pbr::MessageDescriptor Descriptor {
              // First nested type under NetworkHealth's descriptor; APTelemetry takes the second.
              get { return global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.NetworkTelemetry.Types.NetworkHealth.Descriptor.NestedTypes[0]; }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
            pbr::MessageDescriptor pb::IMessage.Descriptor {
              get { return Descriptor; }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
            public NetworkAvailability() {
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
            public NetworkAvailability(NetworkAvailability other) : this() {
              // Every field is a value type or an immutable string, so plain assignment already
              // gives an independent copy.
              numOfTests_ = other.numOfTests_;
              numOfSuccess_ = other.numOfSuccess_;
              successPercentage_ = other.successPercentage_;
              numOfDnsLookup_ = other.numOfDnsLookup_;
              numOfDnsLookupSuccess_ = other.numOfDnsLookupSuccess_;
              dnsLookupSuccessPercentage_ = other.dnsLookupSuccessPercentage_;
              band_ = other.band_;
              _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
            public NetworkAvailability Clone() {
              return new NetworkAvailability(this);
            }

            /// <summary>Field number for the "num_of_tests" field.</summary>
            public const int NumOfTestsFieldNumber = 1;
            /// <summary>
            /// A plain int where 0 doubles as "not reported", since zero is never written and never
            /// merged.
            /// </summary>
            private int numOfTests_;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
            public int NumOfTests {
              get { return numOfTests_; }
              set {
                numOfTests_ = value;
              }
            }

            /// <summary>Field number for the "num_of_success" field.</summary>
            public const int NumOfSuccessFieldNumber = 2;
            private int numOfSuccess_;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
            public int NumOfSuccess {
              get { return numOfSuccess_; }
              set {
                numOfSuccess_ = value;
              }
            }

            /// <summary>Field number for the "success_percentage" field.</summary>
            public const int SuccessPercentageFieldNumber = 3;
            /// <summary>
            /// A double field: whatever value it holds travels as 8 fixed bytes once it is nonzero.
            /// </summary>
            private double successPercentage_;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
            public double SuccessPercentage {
              get { return successPercentage_; }
              set {
                successPercentage_ = value;
              }
            }

            /// <summary>Field number for the "num_of_dns_lookup" field.</summary>
            public const int NumOfDnsLookupFieldNumber = 4;
            private int numOfDnsLookup_;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
            public int NumOfDnsLookup {
              get { return numOfDnsLookup_; }
              set {
                numOfDnsLookup_ = value;
              }
            }

            /// <summary>Field number for the "num_of_dns_lookup_success" field.</summary>
            public const int NumOfDnsLookupSuccessFieldNumber = 5;
            private int numOfDnsLookupSuccess_;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
            public int NumOfDnsLookupSuccess {
              get { return numOfDnsLookupSuccess_; }
              set {
                numOfDnsLookupSuccess_ = value;
              }
            }

            /// <summary>Field number for the "dns_lookup_success_percentage" field.</summary>
            public const int DnsLookupSuccessPercentageFieldNumber = 6;
            private double dnsLookupSuccessPercentage_;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
            public double DnsLookupSuccessPercentage {
              get { return dnsLookupSuccessPercentage_; }
              set {
                dnsLookupSuccessPercentage_ = value;
              }
            }

            /// <summary>Field number for the "band" field.</summary>
            public const int BandFieldNumber = 7;
            /// <summary>
            /// Starts as the empty string, never null, which is why the Length checks elsewhere
            /// need no null test.
            /// </summary>
            private string band_ = "";

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
            public string Band {
              get { return band_; }
              set {
                // Rejects null with an ArgumentNullException and so keeps the field non-null;
                // assign "" to clear it.
                band_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
              }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
            public override bool Equals(object other) {
              return Equals(other as NetworkAvailability);
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
            public bool Equals(NetworkAvailability other) {
              // A null argument is unequal, never an exception.
              if (ReferenceEquals(other, null)) {
                return false;
              }
              if (ReferenceEquals(other, this)) {
                return true;
              }
              if (NumOfTests != other.NumOfTests) return false;
              if (NumOfSuccess != other.NumOfSuccess) return false;
              // Compares the raw bits of the doubles, so two NaNs with the same bit pattern count
              // as equal and 0.0 and -0.0 count as different.
              if (!pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(SuccessPercentage, other.SuccessPercentage)) return false;
              if (NumOfDnsLookup != other.NumOfDnsLookup) return false;
              if (NumOfDnsLookupSuccess != other.NumOfDnsLookupSuccess) return false;
              if (!pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(DnsLookupSuccessPercentage, other.DnsLookupSuccessPercentage)) return false;
              // String == is an ordinal comparison, so case and exact characters matter.
              if (Band != other.Band) return false;
              return Equals(_unknownFields, other._unknownFields);
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
            public override int GetHashCode() {
              // Starts from 1 like the other hash methods and XORs in each non-default field.
              int hash = 1;
              // Fields at their default are left out of the hash, just as they are left off the
              // wire.
              if (NumOfTests != 0) hash ^= NumOfTests.GetHashCode();
              if (NumOfSuccess != 0) hash ^= NumOfSuccess.GetHashCode();
              // Hashes with the same bitwise comparer that Equals uses, so the hash follows how
              // doubles are compared.
              if (SuccessPercentage != 0D) hash ^= pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(SuccessPercentage);
              if (NumOfDnsLookup != 0) hash ^= NumOfDnsLookup.GetHashCode();
              if (NumOfDnsLookupSuccess != 0) hash ^= NumOfDnsLookupSuccess.GetHashCode();
              if (DnsLookupSuccessPercentage != 0D) hash ^= pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(DnsLookupSuccessPercentage);
              // Empty Band contributes nothing; any non-empty value contributes its string hash.
              if (Band.Length != 0) hash ^= Band.GetHashCode();
              if (_unknownFields != null) {
                hash ^= _unknownFields.GetHashCode();
              }
              return hash;
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
            public override string ToString() {
              // JSON rendering, shown in the debugger through the class's DebuggerDisplay
              // attribute.
              return pb::JsonFormatter.ToDiagnosticString(this);
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
            public void WriteTo(pb::CodedOutputStream output) {
              output.WriteRawMessage(this);
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
            void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
              // Tag 8 is field 1 with wire type 0 (varint). The same pattern gives 16 for field 2,
              // 32 for field 4 and 40 for field 5 below.
              if (NumOfTests != 0) {
                output.WriteRawTag(8);
                output.WriteInt32(NumOfTests);
              }
              if (NumOfSuccess != 0) {
                output.WriteRawTag(16);
                output.WriteInt32(NumOfSuccess);
              }
              if (SuccessPercentage != 0D) {
                // Tag 25 is field 3 (24) plus wire type 1, a fixed 8-byte value, which is why
                // doubles take exactly 8 bytes after the tag.
                output.WriteRawTag(25);
                output.WriteDouble(SuccessPercentage);
              }
              if (NumOfDnsLookup != 0) {
                output.WriteRawTag(32);
                output.WriteInt32(NumOfDnsLookup);
              }
              if (NumOfDnsLookupSuccess != 0) {
                output.WriteRawTag(40);
                output.WriteInt32(NumOfDnsLookupSuccess);
              }
              if (DnsLookupSuccessPercentage != 0D) {
                // Tag 49 is field 6 (48) plus wire type 1, another fixed 8-byte double.
                output.WriteRawTag(49);
                output.WriteDouble(DnsLookupSuccessPercentage);
              }
              if (Band.Length != 0) {
                // Tag 58 is field 7 (56) plus wire type 2. WriteString emits the UTF-8 byte length
                // and then the bytes.
                output.WriteRawTag(58);
                output.WriteString(Band);
              }
              // Unknown fields are appended after all known ones, as in the other message classes.
              if (_unknownFields != null) {
                _unknownFields.WriteTo(ref output);
              }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
            public int CalculateSize() {
              // Adds up the same fields that InternalWriteTo writes, under the same non-default
              // conditions, so the two stay in step.
              int size = 0;
              if (NumOfTests != 0) {
                // One tag byte plus the varint length of the value: 5 takes 1 byte and adds 2, 300
                // takes 2 bytes and adds 3, and a negative value is sign-extended to 10 bytes and
                // adds 11.
                size += 1 + pb::CodedOutputStream.ComputeInt32Size(NumOfTests);
              }
              if (NumOfSuccess != 0) {
                size += 1 + pb::CodedOutputStream.ComputeInt32Size(NumOfSuccess);
              }
              if (SuccessPercentage != 0D) {
                // Tag byte plus 8 fixed bytes, whatever the double's value.
                size += 1 + 8;
              }
              if (NumOfDnsLookup != 0) {
                size += 1 + pb::CodedOutputStream.ComputeInt32Size(NumOfDnsLookup);
              }
              if (NumOfDnsLookupSuccess != 0) {
                size += 1 + pb::CodedOutputStream.ComputeInt32Size(NumOfDnsLookupSuccess);
              }
              if (DnsLookupSuccessPercentage != 0D) {
                size += 1 + 8;
              }
              if (Band.Length != 0) {
                // Tag byte plus length prefix plus UTF-8 bytes: a three-letter ASCII string adds 1
                // + 1 + 3 = 5.
                size += 1 + pb::CodedOutputStream.ComputeStringSize(Band);
              }
              if (_unknownFields != null) {
                size += _unknownFields.CalculateSize();
              }
              // Worked total: NumOfTests 10, NumOfSuccess 9 and SuccessPercentage nonzero, with
              // the rest at default, give 2 + 2 + 9 = 13 bytes.
              return size;
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
            public void MergeFrom(NetworkAvailability other) {
              // Null source is ignored.
              if (other == null) {
                return;
              }
              // Only non-default values overwrite, so merging cannot reset a field to 0 or "": a
              // source with NumOfTests 0 leaves this instance's count as it was.
              if (other.NumOfTests != 0) {
                NumOfTests = other.NumOfTests;
              }
              if (other.NumOfSuccess != 0) {
                NumOfSuccess = other.NumOfSuccess;
              }
              // A source value of exactly 0.0 is treated as unset and leaves the current
              // percentage in place.
              if (other.SuccessPercentage != 0D) {
                SuccessPercentage = other.SuccessPercentage;
              }
              if (other.NumOfDnsLookup != 0) {
                NumOfDnsLookup = other.NumOfDnsLookup;
              }
              if (other.NumOfDnsLookupSuccess != 0) {
                NumOfDnsLookupSuccess = other.NumOfDnsLookupSuccess;
              }
              if (other.DnsLookupSuccessPercentage != 0D) {
                DnsLookupSuccessPercentage = other.DnsLookupSuccessPercentage;
              }
              // Goes through the Band setter; the source's Band is never null, so the check there
              // passes.
              if (other.Band.Length != 0) {
                Band = other.Band;
              }
              // Unknown data from both sides is combined rather than replaced.
              _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
            public void MergeFrom(pb::CodedInputStream input) {
              // Merges into this instance, so fields absent from the input keep their current
              // values.
              input.ReadRawMessage(this);
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
            void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
              uint tag;
              while ((tag = input.ReadTag()) != 0) {
              if ((tag & 7) == 4) {
                // Abort on any end group tag.
                return;
              }
              // Each case below matches one field number with its expected wire type only.
              switch(tag) {
                  default:
                    _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
                  case 8: {
                    // Only tag 8 reaches here; field 1 sent with any other wire type goes to the
                    // unknown set instead.
                    NumOfTests = input.ReadInt32();
                    break;
                  }
                  case 16: {
                    NumOfSuccess = input.ReadInt32();
                    break;
                  }
                  case 25: {
                    // ReadDouble reads 8 little-endian bytes, matching the fixed 64-bit wire type
                    // in tag 25.
                    SuccessPercentage = input.ReadDouble();
                    break;
                  }
                  case 32: {
                    NumOfDnsLookup = input.ReadInt32();
                    break;
                  }
                  case 40: {
                    NumOfDnsLookupSuccess = input.ReadInt32();
                    break;
                  }
                  case 49: {
                    // Tag 49 carries field 6 as a fixed 64-bit double, read the same way as tag
                    // 25.
                    DnsLookupSuccessPercentage = input.ReadDouble();
                    break;
                  }
                  case 58: {
                    // Goes through the Band setter; ReadString never returns null, so the null
                    // check there passes.
                    Band = input.ReadString();
                    break;
                  }
                }
              }
            }

          }

          /// <summary>
          ///   Telemetry for Access Points
          /// </summary>
          [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
          public sealed class APTelemetry : pb::IMessage<APTelemetry>
              , pb::IBufferMessage
          {
            /// <summary>
            /// Parser for standalone APTelemetry bytes; NetworkHealth's codec for field 2 uses it
            /// to build each list entry.
            /// </summary>
            private static readonly pb::MessageParser<APTelemetry> _parser = new pb::MessageParser<APTelemetry>(() => new APTelemetry());
            private pb::UnknownFieldSet _unknownFields;
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
            public static pb::MessageParser<APTelemetry> Parser { get { return _parser; } }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
            public static pbr::MessageDescriptor Descriptor {
              // Second nested type under NetworkHealth's descriptor.
              get { return global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.NetworkTelemetry.Types.NetworkHealth.Descriptor.NestedTypes[1]; }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
            pbr::MessageDescriptor pb::IMessage.Descriptor {
              get { return Descriptor; }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
            public APTelemetry() {
            }

            /// <summary>
            /// All four fields are value types, so assignment gives an independent copy.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
            public APTelemetry(APTelemetry other) : this() {
              apTelemetryType_ = other.apTelemetryType_;
              average_ = other.average_;
              min_ = other.min_;
              max_ = other.max_;
              _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
            public APTelemetry Clone() {
              // Deep copy; NetworkHealth's copy constructor also reaches this through its list
              // clone.
              return new APTelemetry(this);
            }

            /// <summary>Field number for the "ap_telemetry_type" field.</summary>
            public const int ApTelemetryTypeFieldNumber = 1;
            /// <summary>
            /// Defaults to None, the zero value, which writing, hashing and merging below treat as
            /// "not set".
            /// </summary>
            private global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.NetworkTelemetry.Types.NetworkHealth.Types.APTelemetryType apTelemetryType_ = global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.NetworkTelemetry.Types.NetworkHealth.Types.APTelemetryType.None;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
            public global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.NetworkTelemetry.Types.NetworkHealth.Types.APTelemetryType ApTelemetryType {
              get { return apTelemetryType_; }
              set {
                apTelemetryType_ = value;
              }
            }

            /// <summary>Field number for the "average" field.</summary>
            public const int AverageFieldNumber = 2;
            private double average_;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
            public double Average {
              get { return average_; }
              set {
                average_ = value;
              }
            }

            /// <summary>Field number for the "min" field.</summary>
            public const int MinFieldNumber = 3;
            /// <summary>
            /// Min and Max are plain ints, so the same varint sizing rules as NetworkAvailability's
            /// counts apply.
            /// </summary>
            private int min_;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
            public int Min {
              get { return min_; }
              set {
                min_ = value;
              }
            }

            /// <summary>Field number for the "max" field.</summary>
            public const int MaxFieldNumber = 4;
            private int max_;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
            public int Max {
              get { return max_; }
              set {
                max_ = value;
              }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
            public override bool Equals(object other) {
              return Equals(other as APTelemetry);
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
            public bool Equals(APTelemetry other) {
              if (ReferenceEquals(other, null)) {
                return false;
              }
              if (ReferenceEquals(other, this)) {
                return true;
              }
              // Compares the enum by numeric value, so undeclared numbers read from the wire are
              // compared the same way as declared ones.
              if (ApTelemetryType != other.ApTelemetryType) return false;
              // Average uses the bitwise double comparer; Min and Max use ordinary integer
              // equality.
              if (!pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(Average, other.Average)) return false;
              if (Min != other.Min) return false;
              if (Max != other.Max) return false;
              return Equals(_unknownFields, other._unknownFields);
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
            public override int GetHashCode() {
              int hash = 1;
              // A type of None adds nothing to the hash, since None is the unset value.
              if (ApTelemetryType != global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.NetworkTelemetry.Types.NetworkHealth.Types.APTelemetryType.None) hash ^= ApTelemetryType.GetHashCode();
              if (Average != 0D) hash ^= pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(Average);
              if (Min != 0) hash ^= Min.GetHashCode();
              if (Max != 0) hash ^= Max.GetHashCode();
              if (_unknownFields != null) {
                hash ^= _unknownFields.GetHashCode();
              }
              return hash;
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
            public override string ToString() {
              return pb::JsonFormatter.ToDiagnosticString(this);
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
            public void WriteTo(pb::CodedOutputStream output) {
              output.WriteRawMessage(this);
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
            void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
              // Tag 8 is field 1 as a varint; enums travel as their integer value.
              if (ApTelemetryType != global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.NetworkTelemetry.Types.NetworkHealth.Types.APTelemetryType.None) {
                output.WriteRawTag(8);
                // The cast sends the underlying number, so the enum's member names never appear on
                // the wire.
                output.WriteEnum((int) ApTelemetryType);
              }
              if (Average != 0D) {
                // Tag 17 is field 2 (16) plus wire type 1 for 8 fixed bytes.
                output.WriteRawTag(17);
                output.WriteDouble(Average);
              }
              if (Min != 0) {
                // Tag 24 is field 3 with wire type 0; Max below uses 32, field 4 with wire type 0.
                output.WriteRawTag(24);
                output.WriteInt32(Min);
              }
              if (Max != 0) {
                output.WriteRawTag(32);
                output.WriteInt32(Max);
              }
              if (_unknownFields != null) {
                _unknownFields.WriteTo(ref output);
              }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
            public int CalculateSize() {
              // Sizes the same fields under the same conditions as InternalWriteTo above.
              int size = 0;
              if (ApTelemetryType != global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.NetworkTelemetry.Types.NetworkHealth.Types.APTelemetryType.None) {
                // ComputeEnumSize sizes the value as a varint. Every declared member (0 to 4) fits
                // in one byte, so a set type adds 2.
                size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) ApTelemetryType);
              }
              if (Average != 0D) {
                // Tag byte plus 8 fixed bytes for the double.
                size += 1 + 8;
              }
              if (Min != 0) {
                size += 1 + pb::CodedOutputStream.ComputeInt32Size(Min);
              }
              if (Max != 0) {
                size += 1 + pb::CodedOutputStream.ComputeInt32Size(Max);
              }
              if (_unknownFields != null) {
                size += _unknownFields.CalculateSize();
              }
              // Worked total: type Rssi (4), a nonzero Average, Min 1 and Max 90 give 2 + 9 + 2 +
              // 2 = 15 bytes.
              return size;
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
            public void MergeFrom(APTelemetry other) {
              if (other == null) {
                return;
              }
              // A source left at None does not clear a type already set here.
              if (other.ApTelemetryType != global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.NetworkTelemetry.Types.NetworkHealth.Types.APTelemetryType.None) {
                ApTelemetryType = other.ApTelemetryType;
              }
              if (other.Average != 0D) {
                Average = other.Average;
              }
              // A source Min or Max of 0 counts as unset, so a real measured zero cannot overwrite
              // a nonzero value by merging.
              if (other.Min != 0) {
                Min = other.Min;
              }
              if (other.Max != 0) {
                Max = other.Max;
              }
              // Unrecognized fields from both sides are kept.
              _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
            public void MergeFrom(pb::CodedInputStream input) {
              // Merges the incoming fields over the current ones instead of resetting them first.
              input.ReadRawMessage(this);
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
            void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
              uint tag;
              while ((tag = input.ReadTag()) != 0) {
              if ((tag & 7) == 4) {
                // Abort on any end group tag.
                return;
              }
              // Only tags 8, 17, 24 and 32 are claimed; everything else is kept through the
              // default branch.
              switch(tag) {
                  default:
                    _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
                  case 8: {
                    // ReadEnum returns the raw number, and the cast keeps it even when no member
                    // is declared for it, so a value such as 7 survives as an unnamed
                    // APTelemetryType and is written back unchanged.
                    ApTelemetryType = (global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.NetworkTelemetry.Types.NetworkHealth.Types.APTelemetryType) input.ReadEnum();
                    break;
                  }
                  case 17: {
                    // Tag 17 carries field 2 as a fixed 64-bit double.
                    Average = input.ReadDouble();
                    break;
                  }
                  case 24: {
                    Min = input.ReadInt32();
                    break;
                  }
                  case 32: {
                    // Tag 32 carries field 4 as a varint.
                    Max = input.ReadInt32();
                    break;
                  }
                }
              }
            }

          }

        }
        #endregion

      }

      /// <summary>
      ///
      /// Network Performance Telemetry of the network device from which
      /// other subscribed entities can infer the overall state of the network
      /// based on measured metrics related to bandwidth, latency, packet loss etc.
      ///
      /// </summary>
      [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
      public sealed class NetworkPerformance : pb::IMessage<NetworkPerformance>
          , pb::IBufferMessage
      {
        /// <summary>
        /// Parser for standalone NetworkPerformance bytes; NetworkTelemetry's field 2 codec uses it
        /// for each list entry.
        /// </summary>
        private static readonly pb::MessageParser<NetworkPerformance> _parser = new pb::MessageParser<NetworkPerformance>(() => new NetworkPerformance());
        private pb::UnknownFieldSet _unknownFields;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public static pb::MessageParser<NetworkPerformance> Parser { get { return _parser; } }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public static pbr::MessageDescriptor Descriptor {
          // Second nested type under NetworkTelemetry's descriptor; NetworkHealth holds the first.
          get { return global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.NetworkTelemetry.Descriptor.NestedTypes[1]; }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        pbr::MessageDescriptor pb::IMessage.Descriptor {
          get { return Descriptor; }
        }

        /// <summary>
        /// All numeric fields start at zero and Band at "", so a new instance writes zero bytes.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public NetworkPerformance() {
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public NetworkPerformance(NetworkPerformance other) : this() {
          // All fields are value types or an immutable string, so assignment gives an independent
          // copy.
          avgUploadBandwidthMbps_ = other.avgUploadBandwidthMbps_;
          avgDownloadBandwidthMbps_ = other.avgDownloadBandwidthMbps_;
          avgPacketLossPercentage_ = other.avgPacketLossPercentage_;
          avgRttMs_ = other.avgRttMs_;
          avgDnsLookupTimeMs_ = other.avgDnsLookupTimeMs_;
          band_ = other.band_;
          jitter_ = other.jitter_;
          mos_ = other.mos_;
          // Unknown data is cloned along with the known fields.
          _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public NetworkPerformance Clone() {
          return new NetworkPerformance(this);
        }

        /// <summary>Field number for the "avg_upload_bandwidth_mbps" field.</summary>
        public const int AvgUploadBandwidthMbpsFieldNumber = 1;
        /// <summary>
        /// Five of the eight fields here are doubles and are each written as a fixed 8-byte value
        /// when nonzero.
        /// </summary>
        private double avgUploadBandwidthMbps_;

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public double AvgUploadBandwidthMbps {
          get { return avgUploadBandwidthMbps_; }
          set {
            avgUploadBandwidthMbps_ = value;
          }
        }

        /// <summary>Field number for the "avg_download_bandwidth_mbps" field.</summary>
        public const int AvgDownloadBandwidthMbpsFieldNumber = 2;
        private double avgDownloadBandwidthMbps_;

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public double AvgDownloadBandwidthMbps {
          get { return avgDownloadBandwidthMbps_; }
          set {
            avgDownloadBandwidthMbps_ = value;
          }
        }

        /// <summary>Field number for the "avg_packet_loss_percentage" field.</summary>
        public const int AvgPacketLossPercentageFieldNumber = 3;
        private double avgPacketLossPercentage_;

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public double AvgPacketLossPercentage {
          get { return avgPacketLossPercentage_; }
          set {
            avgPacketLossPercentage_ = value;
          }
        }

        /// <summary>Field number for the "avg_rtt_ms" field.</summary>
        public const int AvgRttMsFieldNumber = 4;
        /// <summary>
        /// The two int fields use varint encoding, so small values take few bytes and negative ones
        /// take ten.
        /// </summary>
        private int avgRttMs_;

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public int AvgRttMs {
          get { return avgRttMs_; }
          set {
            avgRttMs_ = value;
          }
        }

        /// <summary>Field number for the "avg_dns_lookup_time_ms" field.</summary>
        public const int AvgDnsLookupTimeMsFieldNumber = 5;
        private int avgDnsLookupTimeMs_;

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public int AvgDnsLookupTimeMs {
          get { return avgDnsLookupTimeMs_; }
          set {
            avgDnsLookupTimeMs_ = value;
          }
        }

        /// <summary>Field number for the "band" field.</summary>
        public const int BandFieldNumber = 6;
        /// <summary>
        /// Non-null by default and guarded by the setter below, as NetworkAvailability.Band is.
        /// </summary>
        private string band_ = "";

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public string Band {
          get { return band_; }
          set {
            // Throws on null, keeping Band usable by the Length checks without a null test.
            band_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
          }
        }

        /// <summary>Field number for the "jitter" field.</summary>
        public const int JitterFieldNumber = 7;
        private double jitter_;

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public double Jitter {
          get { return jitter_; }
          set {
            jitter_ = value;
          }
        }

        /// <summary>Field number for the "mos" field.</summary>
        public const int MosFieldNumber = 8;
        private double mos_;

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public double Mos {
          get { return mos_; }
          set {
            mos_ = value;
          }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override bool Equals(object other) {
          // The as-cast turns any other type into null, which the typed overload rejects.
          return Equals(other as NetworkPerformance);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool Equals(NetworkPerformance other) {
          // A null argument is unequal rather than an error.
          if (ReferenceEquals(other, null)) {
            return false;
          }
          if (ReferenceEquals(other, this)) {
            return true;
          }
          // All five doubles go through the bitwise comparer; the two ints and the string use
          // ordinary equality.
          if (!pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(AvgUploadBandwidthMbps, other.AvgUploadBandwidthMbps)) return false;
          if (!pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(AvgDownloadBandwidthMbps, other.AvgDownloadBandwidthMbps)) return false;
          if (!pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(AvgPacketLossPercentage, other.AvgPacketLossPercentage)) return false;
          if (AvgRttMs != other.AvgRttMs) return false;
          if (AvgDnsLookupTimeMs != other.AvgDnsLookupTimeMs) return false;
          if (Band != other.Band) return false;
          if (!pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(Jitter, other.Jitter)) return false;
          if (!pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(Mos, other.Mos)) return false;
          // Unrecognized fields also decide equality.
          return Equals(_unknownFields, other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override int GetHashCode() {
          // Starts from 1 and XORs in each non-default field, mirroring what InternalWriteTo
          // writes.
          int hash = 1;
          // Uses the bitwise comparer's hash so that it agrees with Equals.
          if (AvgUploadBandwidthMbps != 0D) hash ^= pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(AvgUploadBandwidthMbps);
          if (AvgDownloadBandwidthMbps != 0D) hash ^= pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(AvgDownloadBandwidthMbps);
          if (AvgPacketLossPercentage != 0D) hash ^= pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(AvgPacketLossPercentage);
          if (AvgRttMs != 0) hash ^= AvgRttMs.GetHashCode();
          if (AvgDnsLookupTimeMs != 0) hash ^= AvgDnsLookupTimeMs.GetHashCode();
          if (Band.Length != 0) hash ^= Band.GetHashCode();
          if (Jitter != 0D) hash ^= pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(Jitter);
          if (Mos != 0D) hash ^= pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(Mos);
          if (_unknownFields != null) {
            hash ^= _unknownFields.GetHashCode();
          }
          return hash;
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override string ToString() {
          // JSON rendering for inspection, shared with the debugger display.
          return pb::JsonFormatter.ToDiagnosticString(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void WriteTo(pb::CodedOutputStream output) {
          // The stream calls back into InternalWriteTo through IBufferMessage.
          output.WriteRawMessage(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
          if (AvgUploadBandwidthMbps != 0D) {
            // Tag 9 is field 1 (8) plus wire type 1. The other doubles follow the same rule: 17,
            // 25, 57 and 65 for fields 2, 3, 7 and 8.
            output.WriteRawTag(9);
            output.WriteDouble(AvgUploadBandwidthMbps);
          }
          if (AvgDownloadBandwidthMbps != 0D) {
            output.WriteRawTag(17);
            output.WriteDouble(AvgDownloadBandwidthMbps);
          }
          if (AvgPacketLossPercentage != 0D) {
            output.WriteRawTag(25);
            output.WriteDouble(AvgPacketLossPercentage);
          }
          if (AvgRttMs != 0) {
            // Tags 32 and 40 carry fields 4 and 5 as varints.
            output.WriteRawTag(32);
            output.WriteInt32(AvgRttMs);
          }
          if (AvgDnsLookupTimeMs != 0) {
            output.WriteRawTag(40);
            output.WriteInt32(AvgDnsLookupTimeMs);
          }
          if (Band.Length != 0) {
            // Tag 50 is field 6 (48) plus wire type 2 for the length-prefixed string.
            output.WriteRawTag(50);
            output.WriteString(Band);
          }
          if (Jitter != 0D) {
            output.WriteRawTag(57);
            output.WriteDouble(Jitter);
          }
          if (Mos != 0D) {
            output.WriteRawTag(65);
            output.WriteDouble(Mos);
          }
          // Unknown data goes last, after field 8.
          if (_unknownFields != null) {
            _unknownFields.WriteTo(ref output);
          }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public int CalculateSize() {
          // Sums the same fields as InternalWriteTo under the same non-default conditions.
          int size = 0;
          if (AvgUploadBandwidthMbps != 0D) {
            // Worked total: with the three averages nonzero, AvgRttMs 20 and everything else at
            // default, the size is 9 + 9 + 9 + 2 = 29 bytes.
            size += 1 + 8;
          }
          if (AvgDownloadBandwidthMbps != 0D) {
            size += 1 + 8;
          }
          if (AvgPacketLossPercentage != 0D) {
            size += 1 + 8;
          }
          if (AvgRttMs != 0) {
            // One tag byte plus the varint size: a round-trip time of 20 adds 2, and 200 adds 3.
            size += 1 + pb::CodedOutputStream.ComputeInt32Size(AvgRttMs);
          }
          if (AvgDnsLookupTimeMs != 0) {
            size += 1 + pb::CodedOutputStream.ComputeInt32Size(AvgDnsLookupTimeMs);
          }
          // Tag byte plus the string's length prefix and UTF-8 bytes.
          if (Band.Length != 0) {
            size += 1 + pb::CodedOutputStream.ComputeStringSize(Band);
          }
          if (Jitter != 0D) {
            size += 1 + 8;
          }
          if (Mos != 0D) {
            size += 1 + 8;
          }
          if (_unknownFields != null) {
            size += _unknownFields.CalculateSize();
          }
          // The value returned is the exact byte count that InternalWriteTo produces for this
          // message.
          return size;
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void MergeFrom(NetworkPerformance other) {
          // Null source is ignored without error.
          if (other == null) {
            return;
          }
          // Only non-default source values overwrite, so a zero bandwidth in the source keeps the
          // current value instead of clearing it.
          if (other.AvgUploadBandwidthMbps != 0D) {
            AvgUploadBandwidthMbps = other.AvgUploadBandwidthMbps;
          }
          if (other.AvgDownloadBandwidthMbps != 0D) {
            AvgDownloadBandwidthMbps = other.AvgDownloadBandwidthMbps;
          }
          if (other.AvgPacketLossPercentage != 0D) {
            AvgPacketLossPercentage = other.AvgPacketLossPercentage;
          }
          if (other.AvgRttMs != 0) {
            AvgRttMs = other.AvgRttMs;
          }
          if (other.AvgDnsLookupTimeMs != 0) {
            AvgDnsLookupTimeMs = other.AvgDnsLookupTimeMs;
          }
          // Empty source Band leaves the current Band in place.
          if (other.Band.Length != 0) {
            Band = other.Band;
          }
          if (other.Jitter != 0D) {
            Jitter = other.Jitter;
          }
          if (other.Mos != 0D) {
            Mos = other.Mos;
          }
          // Unknown data from both sides is combined.
          _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void MergeFrom(pb::CodedInputStream input) {
          // Merges parsed fields over the current values; fields missing from the input keep what
          // they had.
          input.ReadRawMessage(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGeneratedAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
          uint tag;
          while ((tag = input.ReadTag()) != 0) {
          if ((tag & 7) == 4) {
            // Abort on any end group tag.
            return;
          }
          // Each case matches one field number with its expected wire type; any mismatch goes to
          // the unknown set.
          switch(tag) {
              default:
                _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                break;
              case 9: {
                AvgUploadBandwidthMbps = input.ReadDouble();
                break;
              }
              case 17: {
                AvgDownloadBandwidthMbps = input.ReadDouble();
                break;
              }
              case 25: {
                AvgPacketLossPercentage = input.ReadDouble();
                break;
              }
              case 32: {
                // Tag 32 reads field 4 as a varint int32.
                AvgRttMs = input.ReadInt32();
                break;
              }
              case 40: {
                AvgDnsLookupTimeMs = input.ReadInt32();
                break;
              }
              case 50: {
                // Goes through the Band setter; ReadString never returns null.
                Band = input.ReadString();
                break;
              }
              case 57: {
                // Tag 57 reads field 7 as a fixed 64-bit double; tag 65 below reads field 8 the
                // same way.
                Jitter = input.ReadDouble();
                break;
              }
              case 65: {
                Mos = input.ReadDouble();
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
