/*
 * Defines three protocol buffer message types: EventsStreamRequest holds two partition bounds, a
 * start timestamp and a replica id as plain integers; LocationInfoRequest holds two string
 * identifiers; and LocationInfo wraps two optional nested messages, Location and LocationDetails.
 * Each class uses the same pattern: a static parser creates an empty instance and fills it through
 * InternalMergeFrom, WriteTo routes to InternalWriteTo, and CalculateSize must predict exactly the
 * bytes InternalWriteTo emits. A field equal to its default (zero, empty string or null) is
 * skipped on write, ignored by merge and left out of the hash, so a default value and an absent
 * one look the same. Tags a class does not recognise are kept in _unknownFields and written back
 * out, so parsing and then writing a message keeps them.
 */
namespace Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose {

/// <summary>
/// The debugger shows an instance as the unquoted JSON text returned by ToString.
/// </summary>
[
  System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")
]
public sealed class EventsStreamRequest : Google.Protobuf.IMessage<EventsStreamRequest>, System.IEquatable<EventsStreamRequest>, Google.Protobuf.IDeepCloneable<EventsStreamRequest>, Google.Protobuf.IBufferMessage {
  /// <summary>
  /// One parser shared by all callers; its factory supplies the empty instance that parsing then
  /// fills through InternalMergeFrom.
  /// </summary>
  private static readonly Google.Protobuf.MessageParser<EventsStreamRequest> _parser = new Google.Protobuf.MessageParser<EventsStreamRequest>(() => new EventsStreamRequest());
  /// <summary>
  /// Holds input fields whose tags this class does not handle; it stays null until such a field
  /// arrives, so every member checks for null before using it.
  /// </summary>
  private Google.Protobuf.UnknownFieldSet _unknownFields;
  [System.Diagnostics.DebuggerNonUserCode, System.CodeDom.Compiler.GeneratedCode("protoc", null)] public static Google.Protobuf.MessageParser<EventsStreamRequest> Parser { get { return _parser; } }
  [System.Diagnostics.DebuggerNonUserCode, System.CodeDom.Compiler.GeneratedCode("protoc", null)] public static Google.Protobuf.Reflection.MessageDescriptor Descriptor {
    // Indexes the message list of the file's reflection descriptor; the index must match this
    // message's position in that list, or reflection and JSON output would describe a different
    // message.
    get { return global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.DnaspacesGrpcProtoSpecV129StandardReflection.Descriptor.MessageTypes[34]; }
  }
  [System.Diagnostics.DebuggerNonUserCode, System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  Google.Protobuf.Reflection.MessageDescriptor Google.Protobuf.IMessage.Descriptor {
    get { return Descriptor; }
  }

  [System.Diagnostics.DebuggerNonUserCode, System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public EventsStreamRequest() {
  }
  [System.Diagnostics.DebuggerNonUserCode, System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public EventsStreamRequest(EventsStreamRequest other) : this() {
    minPartition_ = other.minPartition_;
    maxPartition_ = other.maxPartition_;
    fromTimestamp_ = other.fromTimestamp_;
    replicaId_ = other.replicaId_;
    _unknownFields = Google.Protobuf.UnknownFieldSet.Clone(other._unknownFields);
  }

  [System.Diagnostics.DebuggerNonUserCode, System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public EventsStreamRequest Clone() {
    return new EventsStreamRequest(this);
  }

  /// <summary>Field number for the "min_partition" field.</summary>
  public const int MinPartitionFieldNumber = 1;
  /// <summary>
  /// Zero means unset: a zero is neither written nor merged, so a receiver cannot tell an explicit
  /// 0 from an omitted min_partition.
  /// </summary>
  private int minPartition_;
  [System.Diagnostics.DebuggerNonUserCode, System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public int MinPartition {
    get { return minPartition_; }
    set {
      // Any int is accepted, including negatives; nothing in this class relates it to
      // MaxPartition.
      minPartition_ = value;
    }
  }

  /// <summary>Field number for the "max_partition" field.</summary>
  public const int MaxPartitionFieldNumber = 2;
  private int maxPartition_;
  [System.Diagnostics.DebuggerNonUserCode, System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public int MaxPartition {
    get { return maxPartition_; }
    set {
      maxPartition_ = value;
    }
  }

  /// <summary>Field number for the "from_timestamp" field.</summary>
  public const int FromTimestampFieldNumber = 3;
  /// <summary>
  /// The code sets no unit or range on this value; a negative value is legal but takes a full
  /// 10-byte varint on the wire.
  /// </summary>
  private long fromTimestamp_;
  [System.Diagnostics.DebuggerNonUserCode, System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public long FromTimestamp {
    get { return fromTimestamp_; }
    set {
      fromTimestamp_ = value;
    }
  }

  /// <summary>Field number for the "replica_id" field.</summary>
  public const int ReplicaIdFieldNumber = 4;
  /// <summary>
  /// Follows the same zero-means-unset rule as the partition fields.
  /// </summary>
  private int replicaId_;
  [System.Diagnostics.DebuggerNonUserCode, System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public int ReplicaId {
    get { return replicaId_; }
    set {
      replicaId_ = value;
    }
  }

  [System.Diagnostics.DebuggerNonUserCode, System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override bool Equals(object other) {
    // The as cast turns null and objects of other types into null, which the typed overload then
    // rejects.
    return Equals(other as EventsStreamRequest);
  }

  [System.Diagnostics.DebuggerNonUserCode, System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool Equals(EventsStreamRequest other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    // Known fields are compared in field-number order and the first mismatch returns false;
    // unknown fields count too, so two messages with the same known fields but different
    // unrecognised input are unequal.
    if (MinPartition != other.MinPartition) return false;
    if (MaxPartition != other.MaxPartition) return false;
    if (FromTimestamp != other.FromTimestamp) return false;
    if (ReplicaId != other.ReplicaId) return false;
    // The static object.Equals treats two null sets as equal and one null set as unequal.
    return Equals(_unknownFields, other._unknownFields);
  }

  [System.Diagnostics.DebuggerNonUserCode, System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override int GetHashCode() {
    // Starts at 1 and XORs in the hash of each non-default field, so default fields add nothing,
    // as in Equals. Example: only MinPartition = 5 gives 1 ^ 5 = 4. MinPartition = 5 with
    // MaxPartition = 5 cancels back to 1, the hash of an empty message, which is allowed because
    // Equals makes the final decision.
    int hash = 1;
    if (MinPartition != 0) hash ^= MinPartition.GetHashCode();
    if (MaxPartition != 0) hash ^= MaxPartition.GetHashCode();
    if (FromTimestamp != 0L) hash ^= FromTimestamp.GetHashCode();
    if (ReplicaId != 0) hash ^= ReplicaId.GetHashCode();
    if (_unknownFields != null) {
      hash ^= _unknownFields.GetHashCode();
    }
    return hash;
  }

  [System.Diagnostics.DebuggerNonUserCode, System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override string ToString() {
    // Gives JSON text for logs and the debugger display; it is not the wire format.
    return Google.Protobuf.JsonFormatter.ToDiagnosticString(this);
  }

  [System.Diagnostics.DebuggerNonUserCode, System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void WriteTo(Google.Protobuf.CodedOutputStream output) {
    // Takes the buffer-based path, which ends in InternalWriteTo below.
    output.WriteRawMessage(this);
  }
  [System.Diagnostics.DebuggerNonUserCode, System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  void Google.Protobuf.IBufferMessage.InternalWriteTo(ref Google.Protobuf.WriteContext output) {
    // A tag is the field number shifted left three bits plus wire type 0 (varint): field 1 gives
    // 8, field 2 gives 16, field 3 gives 24, field 4 gives 32. Fields are written in ascending
    // number order and only when non-zero.
    if (MinPartition != 0) {
      output.WriteRawTag(8);
      output.WriteInt32(MinPartition);
    }
    if (MaxPartition != 0) {
      output.WriteRawTag(16);
      output.WriteInt32(MaxPartition);
    }
    if (FromTimestamp != 0L) {
      output.WriteRawTag(24);
      output.WriteInt64(FromTimestamp);
    }
    if (ReplicaId != 0) {
      output.WriteRawTag(32);
      output.WriteInt32(ReplicaId);
    }
    // Unknown fields come last, after the known ones, so data this class does not understand
    // survives a parse-and-write round trip.
    if (_unknownFields != null) {
      _unknownFields.WriteTo(ref output);
    }
  }

  [System.Diagnostics.DebuggerNonUserCode, System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public int CalculateSize() {
    // Must agree with InternalWriteTo byte for byte: each present field costs one tag byte, since
    // all four tags are below 128, plus its varint length. Example: MinPartition = 300 needs two
    // varint bytes and adds 3; a negative int32 is sign-extended to 10 bytes and adds 11.
    int size = 0;
    if (MinPartition != 0) {
      size += 1 + Google.Protobuf.CodedOutputStream.ComputeInt32Size(MinPartition);
    }
    if (MaxPartition != 0) {
      size += 1 + Google.Protobuf.CodedOutputStream.ComputeInt32Size(MaxPartition);
    }
    if (FromTimestamp != 0L) {
      size += 1 + Google.Protobuf.CodedOutputStream.ComputeInt64Size(FromTimestamp);
    }
    if (ReplicaId != 0) {
      size += 1 + Google.Protobuf.CodedOutputStream.ComputeInt32Size(ReplicaId);
    }
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  [System.Diagnostics.DebuggerNonUserCode, System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void MergeFrom(EventsStreamRequest other) {
    // Merging from null changes nothing.
    if (other == null) {
      return;
    }
    // Only non-zero values overwrite, so a merge can never reset a field to zero; assign 0
    // directly to clear one.
    if (other.MinPartition != 0) {
      MinPartition = other.MinPartition;
    }
    if (other.MaxPartition != 0) {
      MaxPartition = other.MaxPartition;
    }
    if (other.FromTimestamp != 0L) {
      FromTimestamp = other.FromTimestamp;
    }
    if (other.ReplicaId != 0) {
      ReplicaId = other.ReplicaId;
    }
    // Unknown fields from both messages are combined, not replaced.
    _unknownFields = Google.Protobuf.UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }

  [System.Diagnostics.DebuggerNonUserCode, System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void MergeFrom(Google.Protobuf.CodedInputStream input) {
    // Parses into this existing instance, so a field already set keeps its value unless the input
    // carries that field.
    input.ReadRawMessage(this);
  }
  [System.Diagnostics.DebuggerNonUserCode, System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  void Google.Protobuf.IBufferMessage.InternalMergeFrom(ref Google.Protobuf.ParseContext input) {
    uint tag;
    // ReadTag returns 0 at the end of the input or of the current length limit, which ends the
    // loop.
    while ((tag = input.ReadTag()) != 0) {
      // The low three bits hold the wire type, and type 4 ends a group, so control returns to
      // whoever is reading the enclosing group.
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      // If a scalar tag repeats, the later value overwrites the earlier one, so the last value
      // wins. Any tag not listed goes to default and is kept in _unknownFields, including a known
      // field number sent with a different wire type.
      switch(tag) {
        default:
          _unknownFields = Google.Protobuf.UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
          break;
        case 8: {
          MinPartition = input.ReadInt32();
          break;
        }
        case 16: {
          MaxPartition = input.ReadInt32();
          break;
        }
        case 24: {
          FromTimestamp = input.ReadInt64();
          break;
        }
        case 32: {
          ReplicaId = input.ReadInt32();
          break;
        }
      }
    }
  }

}

[
  System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")
]
public sealed class LocationInfoRequest : Google.Protobuf.IMessage<LocationInfoRequest>, System.IEquatable<LocationInfoRequest>, Google.Protobuf.IDeepCloneable<LocationInfoRequest>, Google.Protobuf.IBufferMessage {
  /// <summary>
  /// Shared parser that creates empty instances for InternalMergeFrom to fill.
  /// </summary>
  private static readonly Google.Protobuf.MessageParser<LocationInfoRequest> _parser = new Google.Protobuf.MessageParser<LocationInfoRequest>(() => new LocationInfoRequest());
  private Google.Protobuf.UnknownFieldSet _unknownFields;
  [System.Diagnostics.DebuggerNonUserCode, System.CodeDom.Compiler.GeneratedCode("protoc", null)] public static Google.Protobuf.MessageParser<LocationInfoRequest> Parser { get { return _parser; } }
  [System.Diagnostics.DebuggerNonUserCode, System.CodeDom.Compiler.GeneratedCode("protoc", null)] public static Google.Protobuf.Reflection.MessageDescriptor Descriptor {
    // The index must match this message's position in the descriptor's message list.
    get { return global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.DnaspacesGrpcProtoSpecV129StandardReflection.Descriptor.MessageTypes[35]; }
  }
  [System.Diagnostics.DebuggerNonUserCode, System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  Google.Protobuf.Reflection.MessageDescriptor Google.Protobuf.IMessage.Descriptor {
    get { return Descriptor; }
  }

  [System.Diagnostics.DebuggerNonUserCode, System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public LocationInfoRequest() {
  }
  [System.Diagnostics.DebuggerNonUserCode, System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public LocationInfoRequest(LocationInfoRequest other) : this() {
    // Strings are immutable, so the copy and the source can share the same string references.
    locationId_ = other.locationId_;
    partnerTenantId_ = other.partnerTenantId_;
    _unknownFields = Google.Protobuf.UnknownFieldSet.Clone(other._unknownFields);
  }

  [System.Diagnostics.DebuggerNonUserCode, System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public LocationInfoRequest Clone() {
    return new LocationInfoRequest(this);
  }

  /// <summary>Field number for the "location_id" field.</summary>
  public const int LocationIdFieldNumber = 1;
  /// <summary>
  /// Starts empty rather than null, and the setter rejects null, so the rest of the class can read
  /// Length without null checks.
  /// </summary>
  private string locationId_ = "";
  [System.Diagnostics.DebuggerNonUserCode, System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public string LocationId {
    get { return locationId_; }
    set {
      // CheckNotNull throws ArgumentNullException for null; assign "" to clear the field instead.
      locationId_ = Google.Protobuf.ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "partner_tenant_id" field.</summary>
  public const int PartnerTenantIdFieldNumber = 2;
  private string partnerTenantId_ = "";
  [System.Diagnostics.DebuggerNonUserCode, System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public string PartnerTenantId {
    get { return partnerTenantId_; }
    set {
      partnerTenantId_ = Google.Protobuf.ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  [System.Diagnostics.DebuggerNonUserCode, System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override bool Equals(object other) {
    return Equals(other as LocationInfoRequest);
  }

  [System.Diagnostics.DebuggerNonUserCode, System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool Equals(LocationInfoRequest other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    // String != compares contents ordinally, so ids that differ only in letter case make the
    // messages unequal.
    if (LocationId != other.LocationId) return false;
    if (PartnerTenantId != other.PartnerTenantId) return false;
    return Equals(_unknownFields, other._unknownFields);
  }

  [System.Diagnostics.DebuggerNonUserCode, System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override int GetHashCode() {
    int hash = 1;
    // Empty strings are skipped, as they are on write and merge, keeping the hash consistent with
    // Equals.
    if (LocationId.Length != 0) hash ^= LocationId.GetHashCode();
    if (PartnerTenantId.Length != 0) hash ^= PartnerTenantId.GetHashCode();
    if (_unknownFields != null) {
      hash ^= _unknownFields.GetHashCode();
    }
    return hash;
  }

  [System.Diagnostics.DebuggerNonUserCode, System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override string ToString() {
    return Google.Protobuf.JsonFormatter.ToDiagnosticString(this);
  }

  [System.Diagnostics.DebuggerNonUserCode, System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void WriteTo(Google.Protobuf.CodedOutputStream output) {
    output.WriteRawMessage(this);
  }
  [System.Diagnostics.DebuggerNonUserCode, System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  void Google.Protobuf.IBufferMessage.InternalWriteTo(ref Google.Protobuf.WriteContext output) {
    // These tags use wire type 2 (length-delimited): field 1 gives (1 << 3) | 2 = 10, and field 2
    // gives 18. WriteString writes the UTF-8 byte length, then the bytes.
    if (LocationId.Length != 0) {
      output.WriteRawTag(10);
      output.WriteString(LocationId);
    }
    if (PartnerTenantId.Length != 0) {
      output.WriteRawTag(18);
      output.WriteString(PartnerTenantId);
    }
    if (_unknownFields != null) {
      _unknownFields.WriteTo(ref output);
    }
  }

  [System.Diagnostics.DebuggerNonUserCode, System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public int CalculateSize() {
    int size = 0;
    // ComputeStringSize counts the length prefix plus UTF-8 bytes, not characters. Example: "café"
    // is 5 bytes with a one-byte prefix, so the field costs 1 + 1 + 5 = 7.
    if (LocationId.Length != 0) {
      size += 1 + Google.Protobuf.CodedOutputStream.ComputeStringSize(LocationId);
    }
    if (PartnerTenantId.Length != 0) {
      size += 1 + Google.Protobuf.CodedOutputStream.ComputeStringSize(PartnerTenantId);
    }
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  [System.Diagnostics.DebuggerNonUserCode, System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void MergeFrom(LocationInfoRequest other) {
    if (other == null) {
      return;
    }
    // An empty string in other never overwrites a value already held here.
    if (other.LocationId.Length != 0) {
      LocationId = other.LocationId;
    }
    if (other.PartnerTenantId.Length != 0) {
      PartnerTenantId = other.PartnerTenantId;
    }
    _unknownFields = Google.Protobuf.UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }

  [System.Diagnostics.DebuggerNonUserCode, System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void MergeFrom(Google.Protobuf.CodedInputStream input) {
    input.ReadRawMessage(this);
  }
  [System.Diagnostics.DebuggerNonUserCode, System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  void Google.Protobuf.IBufferMessage.InternalMergeFrom(ref Google.Protobuf.ParseContext input) {
    uint tag;
    // Reads until ReadTag returns 0 at the end of input or the length limit.
    while ((tag = input.ReadTag()) != 0) {
      // Wire type 4 ends a group; parsing stops and returns to the caller.
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      // A repeated string tag overwrites the earlier value; unlisted tags are kept as unknown
      // fields.
      switch(tag) {
        default:
          _unknownFields = Google.Protobuf.UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
          break;
        case 10: {
          LocationId = input.ReadString();
          break;
        }
        case 18: {
          PartnerTenantId = input.ReadString();
          break;
        }
      }
    }
  }

}

[
  System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")
]
public sealed class LocationInfo : Google.Protobuf.IMessage<LocationInfo>, System.IEquatable<LocationInfo>, Google.Protobuf.IDeepCloneable<LocationInfo>, Google.Protobuf.IBufferMessage {
  /// <summary>
  /// Shared parser whose factory gives the empty LocationInfo that parsing fills.
  /// </summary>
  private static readonly Google.Protobuf.MessageParser<LocationInfo> _parser = new Google.Protobuf.MessageParser<LocationInfo>(() => new LocationInfo());
  private Google.Protobuf.UnknownFieldSet _unknownFields;
  [System.Diagnostics.DebuggerNonUserCode, System.CodeDom.Compiler.GeneratedCode("protoc", null)] public static Google.Protobuf.MessageParser<LocationInfo> Parser { get { return _parser; } }
  [System.Diagnostics.DebuggerNonUserCode, System.CodeDom.Compiler.GeneratedCode("protoc", null)] public static Google.Protobuf.Reflection.MessageDescriptor Descriptor {
    // The index must match this message's position in the descriptor's message list.
    get { return global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.DnaspacesGrpcProtoSpecV129StandardReflection.Descriptor.MessageTypes[36]; }
  }
  [System.Diagnostics.DebuggerNonUserCode, System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  Google.Protobuf.Reflection.MessageDescriptor Google.Protobuf.IMessage.Descriptor {
    get { return Descriptor; }
  }

  [System.Diagnostics.DebuggerNonUserCode, System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public LocationInfo() {
  }
  [System.Diagnostics.DebuggerNonUserCode, System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public LocationInfo(LocationInfo other) : this() {
    // Each nested message goes through its own Clone instead of sharing the reference; a null
    // field stays null in the copy.
    location_ = other.location_ != null ? other.location_.Clone() : null;
    locationDetails_ = other.locationDetails_ != null ? other.locationDetails_.Clone() : null;
    _unknownFields = Google.Protobuf.UnknownFieldSet.Clone(other._unknownFields);
  }

  [System.Diagnostics.DebuggerNonUserCode, System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public LocationInfo Clone() {
    return new LocationInfo(this);
  }

  /// <summary>Field number for the "location" field.</summary>
  public const int LocationFieldNumber = 2;
  /// <summary>
  /// Null means absent: a null location is not written, hashed or merged, and the setter accepts
  /// null to clear it. The field numbers here start at 2, so input carrying field 1 lands in
  /// _unknownFields.
  /// </summary>
  private global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.Location location_;
  [System.Diagnostics.DebuggerNonUserCode, System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.Location Location {
    get { return location_; }
    set {
      location_ = value;
    }
  }

  /// <summary>Field number for the "location_details" field.</summary>
  public const int LocationDetailsFieldNumber = 3;
  /// <summary>
  /// Follows the same null-means-absent rule as location_.
  /// </summary>
  private global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.LocationDetails locationDetails_;
  [System.Diagnostics.DebuggerNonUserCode, System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.LocationDetails LocationDetails {
    get { return locationDetails_; }
    set {
      locationDetails_ = value;
    }
  }

  [System.Diagnostics.DebuggerNonUserCode, System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override bool Equals(object other) {
    return Equals(other as LocationInfo);
  }

  [System.Diagnostics.DebuggerNonUserCode, System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool Equals(LocationInfo other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    // Static object.Equals treats two nulls as equal and one null as unequal; otherwise it defers
    // to the nested message's own Equals.
    if (!object.Equals(Location, other.Location)) return false;
    if (!object.Equals(LocationDetails, other.LocationDetails)) return false;
    return Equals(_unknownFields, other._unknownFields);
  }

  [System.Diagnostics.DebuggerNonUserCode, System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override int GetHashCode() {
    int hash = 1;
    // The null checks keep absent sub-messages out of the hash, matching Equals.
    if (location_ != null) hash ^= Location.GetHashCode();
    if (locationDetails_ != null) hash ^= LocationDetails.GetHashCode();
    if (_unknownFields != null) {
      hash ^= _unknownFields.GetHashCode();
    }
    return hash;
  }

  [System.Diagnostics.DebuggerNonUserCode, System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override string ToString() {
    return Google.Protobuf.JsonFormatter.ToDiagnosticString(this);
  }

  [System.Diagnostics.DebuggerNonUserCode, System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void WriteTo(Google.Protobuf.CodedOutputStream output) {
    output.WriteRawMessage(this);
  }
  [System.Diagnostics.DebuggerNonUserCode, System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  void Google.Protobuf.IBufferMessage.InternalWriteTo(ref Google.Protobuf.WriteContext output) {
    // Nested messages use wire type 2: field 2 gives 18 and field 3 gives 26. WriteMessage writes
    // the nested length before its bytes, which is why CalculateSize uses ComputeMessageSize.
    if (location_ != null) {
      output.WriteRawTag(18);
      output.WriteMessage(Location);
    }
    if (locationDetails_ != null) {
      output.WriteRawTag(26);
      output.WriteMessage(LocationDetails);
    }
    if (_unknownFields != null) {
      _unknownFields.WriteTo(ref output);
    }
  }

  [System.Diagnostics.DebuggerNonUserCode, System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public int CalculateSize() {
    // Example: a Location of 10 bytes costs 1 tag byte, 1 length byte and 10 body bytes, adding
    // 12.
    int size = 0;
    if (location_ != null) {
      size += 1 + Google.Protobuf.CodedOutputStream.ComputeMessageSize(Location);
    }
    if (locationDetails_ != null) {
      size += 1 + Google.Protobuf.CodedOutputStream.ComputeMessageSize(LocationDetails);
    }
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  [System.Diagnostics.DebuggerNonUserCode, System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void MergeFrom(LocationInfo other) {
    if (other == null) {
      return;
    }
    // A nested message is merged into the one held here instead of replacing it; an empty instance
    // is created first when none exists yet.
    if (other.location_ != null) {
      if (location_ == null) {
        Location = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.Location();
      }
      Location.MergeFrom(other.Location);
    }
    // Uses the same create-then-merge rule for LocationDetails.
    if (other.locationDetails_ != null) {
      if (locationDetails_ == null) {
        LocationDetails = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.LocationDetails();
      }
      LocationDetails.MergeFrom(other.LocationDetails);
    }
    // Unknown fields from both messages are combined.
    _unknownFields = Google.Protobuf.UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }

  [System.Diagnostics.DebuggerNonUserCode, System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void MergeFrom(Google.Protobuf.CodedInputStream input) {
    input.ReadRawMessage(this);
  }
  [System.Diagnostics.DebuggerNonUserCode, System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  void Google.Protobuf.IBufferMessage.InternalMergeFrom(ref Google.Protobuf.ParseContext input) {
    uint tag;
    // The loop ends when ReadTag returns 0 at the end of input or the length limit.
    while ((tag = input.ReadTag()) != 0) {
      // Wire type 4 ends a group, so parsing returns to the enclosing reader.
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      switch(tag) {
        default:
          _unknownFields = Google.Protobuf.UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
          break;
        // A repeated tag 18 is read into the existing Location rather than a fresh one, matching
        // MergeFrom(LocationInfo); a new instance is created only when none exists yet.
        case 18: {
          if (location_ == null) {
            Location = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.Location();
          }
          input.ReadMessage(Location);
          break;
        }
        // Uses the same rule for LocationDetails: create it once, then read each occurrence into
        // it.
        case 26: {
          if (locationDetails_ == null) {
            LocationDetails = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.LocationDetails();
          }
          input.ReadMessage(LocationDetails);
          break;
        }
      }
    }
  }

}

}
