/*
 * Defines a Protocol Buffers message for one user presence event and a nested message for user
 * counts. The event carries an event kind, visit identifiers, entry and exit times, user and
 * location messages, and active and inactive counts. Every field starts at zero, empty or null,
 * and that default counts as absent: it is skipped when writing, sizing, hashing and merging.
 * Encoding runs through WriteTo into InternalWriteTo, whose byte count must match CalculateSize.
 * Decoding runs through MergeFrom(CodedInputStream) into InternalMergeFrom, which dispatches on
 * wire tags and keeps unrecognised ones in _unknownFields, so re-encoding does not drop them.
 */
namespace Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose;

/// <summary>
/// Mutable message whose equality is by value over all fifteen fields and the kept unknown fields,
/// so two instances parsed from the same bytes compare equal and hash alike.
/// </summary>
[System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
public sealed class UserPresence : global::Google.Protobuf.IMessage<UserPresence>, global::Google.Protobuf.IMessage, global::System.IEquatable<UserPresence>, global::Google.Protobuf.IDeepCloneable<UserPresence>, global::Google.Protobuf.IBufferMessage {
  /// <summary>
  /// Static parser shared by every caller; its factory hands out a fresh empty UserPresence for
  /// each parse, which InternalMergeFrom then fills.
  /// </summary>
  private static readonly global::Google.Protobuf.MessageParser<UserPresence> _parser = new global::Google.Protobuf.MessageParser<UserPresence>(() => new UserPresence());
  /// <summary>
  /// Holds fields read from the wire under tags this class has no case for. It stays null until one
  /// is seen, is appended after the known fields on write, and is counted by CalculateSize, Equals
  /// and GetHashCode.
  /// </summary>
  private global::Google.Protobuf.UnknownFieldSet _unknownFields;

  /// <summary>
  /// Entry point for ParseFrom-style calls that build a new message from bytes or streams.
  /// </summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public static global::Google.Protobuf.MessageParser<UserPresence> Parser { get { return _parser; } }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public static global::Google.Protobuf.Reflection.MessageDescriptor Descriptor {
    // Looks up this message's descriptor by its position in the file-level reflection descriptor.
    // The index must match the order of message types there, or reflection and the JSON text from
    // ToString would describe a different message.
    get { return global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.DnaspacesGrpcProtoSpecV129StandardReflection.Descriptor.MessageTypes[12]; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  global::Google.Protobuf.Reflection.MessageDescriptor global::Google.Protobuf.IMessage.Descriptor {
    // Explicit interface form so code holding only an IMessage reaches the same static descriptor.
    get { return Descriptor; }
  }

  /// <summary>
  /// Leaves every field at its default: UserEntryEvent, ConnWireless, zero numbers, empty strings
  /// and null nested messages.
  /// </summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public UserPresence() {
  }

  /// <summary>
  /// Copy constructor behind Clone. Enums, bools, numbers and strings are assigned directly, since
  /// strings are immutable. Each non-null nested message goes through its own Clone instead of
  /// sharing the reference, and null stays null.
  /// </summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public UserPresence(UserPresence other) : this() {
    presenceEventType_ = other.presenceEventType_;
    wasInActive_ = other.wasInActive_;
    user_ = other.user_ != null ? other.user_.Clone() : null;
    location_ = other.location_ != null ? other.location_.Clone() : null;
    rawUserId_ = other.rawUserId_;
    visitId_ = other.visitId_;
    entryTimestamp_ = other.entryTimestamp_;
    entryDateTime_ = other.entryDateTime_;
    exitTimestamp_ = other.exitTimestamp_;
    exitDateTime_ = other.exitDateTime_;
    visitDurationMinutes_ = other.visitDurationMinutes_;
    timeZone_ = other.timeZone_;
    // UserCount.Clone, shown below, builds a new instance with its three ints copied, so the
    // copy's counts can change without touching the source's.
    activeUsersCount_ = other.activeUsersCount_ != null ? other.activeUsersCount_.Clone() : null;
    inActiveUsersCount_ = other.inActiveUsersCount_ != null ? other.inActiveUsersCount_.Clone() : null;
    connection_ = other.connection_;
    // Unknown fields travel with the copy, so a clone re-encodes to the same bytes as its source.
    _unknownFields = global::Google.Protobuf.UnknownFieldSet.Clone(other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public UserPresence Clone() {
    // Deep copy required by IDeepCloneable; equal to this instance by Equals right after the call.
    return new UserPresence(this);
  }

  /// <summary>
  /// Defaults to UserEntryEvent, numeric 0, the wire default. An entry event is therefore never
  /// written, and after parsing it cannot be told apart from a message that lacked field 1.
  /// </summary>
  private UserPresenceEventType presenceEventType_ = UserPresenceEventType.UserEntryEvent;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public UserPresenceEventType PresenceEventType {
    get { return presenceEventType_; }
    set { presenceEventType_ = value; }
  }

  /// <summary>
  /// Field numbers form the wire tags as number shifted left three bits OR wire type: field 1 as a
  /// varint gives 1&lt;&lt;3|0 = 8, the tag used in InternalWriteTo and InternalMergeFrom.
  /// </summary>
  public const int PresenceEventTypeFieldNumber = 1;

  public const int WasInActiveFieldNumber = 2;
  /// <summary>
  /// false counts as unset. true is written as tag 16 followed by a single value byte.
  /// </summary>
  private bool wasInActive_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool WasInActive {
    get { return wasInActive_; }
    set { wasInActive_ = value; }
  }

  public const int UserFieldNumber = 3;
  /// <summary>
  /// Null means absent. The setter has no null check, so assigning null clears the field and it is
  /// then skipped on write and in the hash.
  /// </summary>
  private User user_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public User User {
    get { return user_; }
    set { user_ = value; }
  }

  public const int LocationFieldNumber = 4;
  /// <summary>
  /// Same presence rules as user_: null is absent, and parsing or merging creates an instance on
  /// demand before merging into it.
  /// </summary>
  private Location location_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public Location Location {
    get { return location_; }
    set { location_ = value; }
  }

  public const int RawUserIdFieldNumber = 5;
  /// <summary>
  /// Strings start at zero length and their setters pass values through CheckNotNull, which rejects
  /// null. That is why every method below can read Length without a null test.
  /// </summary>
  private string rawUserId_ = "";
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public string RawUserId {
    get { return rawUserId_; }
    set { rawUserId_ = global::Google.Protobuf.ProtoPreconditions.CheckNotNull(value, "value"); }
  }

  public const int VisitIdFieldNumber = 6;
  private string visitId_ = "";
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public string VisitId {
    get { return visitId_; }
    set { visitId_ = global::Google.Protobuf.ProtoPreconditions.CheckNotNull(value, "value"); }
  }

  public const int EntryTimestampFieldNumber = 7;
  /// <summary>
  /// Signed 64-bit value sent as a plain varint. A negative value costs ten bytes on the wire, and
  /// 0 is treated as unset.
  /// </summary>
  private long entryTimestamp_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public long EntryTimestamp {
    get { return entryTimestamp_; }
    set { entryTimestamp_ = value; }
  }

  public const int EntryDateTimeFieldNumber = 8;
  /// <summary>
  /// Text kept beside the numeric entry timestamp; nothing in this class checks that the two agree.
  /// </summary>
  private string entryDateTime_ = "";
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public string EntryDateTime {
    get { return entryDateTime_; }
    set { entryDateTime_ = global::Google.Protobuf.ProtoPreconditions.CheckNotNull(value, "value"); }
  }

  public const int ExitTimestampFieldNumber = 9;
  /// <summary>
  /// Like entryTimestamp_, 0 is unset, so an exit time of exactly zero is never written.
  /// </summary>
  private long exitTimestamp_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public long ExitTimestamp {
    get { return exitTimestamp_; }
    set { exitTimestamp_ = value; }
  }

  public const int ExitDateTimeFieldNumber = 10;
  private string exitDateTime_ = "";
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public string ExitDateTime {
    get { return exitDateTime_; }
    set { exitDateTime_ = global::Google.Protobuf.ProtoPreconditions.CheckNotNull(value, "value"); }
  }

  public const int VisitDurationMinutesFieldNumber = 11;
  /// <summary>
  /// Signed 32-bit varint. A zero duration is not written, and MergeFrom will not copy a zero over
  /// an existing value.
  /// </summary>
  private int visitDurationMinutes_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public int VisitDurationMinutes {
    get { return visitDurationMinutes_; }
    set { visitDurationMinutes_ = value; }
  }

  public const int TimeZoneFieldNumber = 12;
  /// <summary>
  /// Stored as given; the class neither validates nor interprets the zone text.
  /// </summary>
  private string timeZone_ = "";
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public string TimeZone {
    get { return timeZone_; }
    set { timeZone_ = global::Google.Protobuf.ProtoPreconditions.CheckNotNull(value, "value"); }
  }

  public const int ActiveUsersCountFieldNumber = 13;
  /// <summary>
  /// Nested count message, null when absent. Both count fields share the UserCount type declared
  /// under Types.
  /// </summary>
  private Types.UserCount activeUsersCount_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public Types.UserCount ActiveUsersCount {
    get { return activeUsersCount_; }
    set { activeUsersCount_ = value; }
  }

  public const int InActiveUsersCountFieldNumber = 14;
  private Types.UserCount inActiveUsersCount_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public Types.UserCount InActiveUsersCount {
    get { return inActiveUsersCount_; }
    set { inActiveUsersCount_ = value; }
  }

  /// <summary>
  /// Defaults to ConnWireless (0). A wireless connection is therefore never written and is what a
  /// parsed message reports when field 15 is missing.
  /// </summary>
  private Connection connection_ = Connection.ConnWireless;

  public const int ConnectionFieldNumber = 15;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public Connection Connection {
    get { return connection_; }
    set { connection_ = value; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override bool Equals(object other) {
    // The as cast turns any non-UserPresence argument into null, which the typed overload reports
    // as unequal.
    return Equals(other as UserPresence);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool Equals(UserPresence other) {
    // A null argument is never equal, even though this instance may hold only defaults.
    if (ReferenceEquals(other, null)) {
      return false;
    }
    // Same instance returns true before comparing the fifteen fields one by one.
    if (ReferenceEquals(other, this)) {
      return true;
    }
    if (PresenceEventType != other.PresenceEventType) return false;
    if (WasInActive != other.WasInActive) return false;
    // Static object.Equals treats two nulls as equal and one null as unequal. Otherwise it defers
    // to the nested message's Equals, so an absent user only matches another absent user.
    if (!object.Equals(User, other.User)) return false;
    if (!object.Equals(Location, other.Location)) return false;
    // String == compares contents ordinally, so identifiers differing only in letter case are
    // unequal.
    if (RawUserId != other.RawUserId) return false;
    if (VisitId != other.VisitId) return false;
    if (EntryTimestamp != other.EntryTimestamp) return false;
    if (EntryDateTime != other.EntryDateTime) return false;
    if (ExitTimestamp != other.ExitTimestamp) return false;
    if (ExitDateTime != other.ExitDateTime) return false;
    if (VisitDurationMinutes != other.VisitDurationMinutes) return false;
    if (TimeZone != other.TimeZone) return false;
    if (!object.Equals(ActiveUsersCount, other.ActiveUsersCount)) return false;
    if (!object.Equals(InActiveUsersCount, other.InActiveUsersCount)) return false;
    if (Connection != other.Connection) return false;
    // Unknown fields count too: two messages with identical known fields but different
    // unrecognised data are unequal.
    return Equals(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override int GetHashCode() {
    // Starts at 1 and XORs in the hash of each non-default field. A field explicitly set to its
    // default hashes like an absent one, which keeps the hash consistent with Equals, since Equals
    // sees no difference between the two.
    int hash = 1;
    if (PresenceEventType != UserPresenceEventType.UserEntryEvent) hash ^= PresenceEventType.GetHashCode();
    if (WasInActive != false) hash ^= WasInActive.GetHashCode();
    if (user_ != null) hash ^= User.GetHashCode();
    if (location_ != null) hash ^= Location.GetHashCode();
    if (RawUserId.Length != 0) hash ^= RawUserId.GetHashCode();
    if (VisitId.Length != 0) hash ^= VisitId.GetHashCode();
    if (EntryTimestamp != 0L) hash ^= EntryTimestamp.GetHashCode();
    if (EntryDateTime.Length != 0) hash ^= EntryDateTime.GetHashCode();
    if (ExitTimestamp != 0L) hash ^= ExitTimestamp.GetHashCode();
    if (ExitDateTime.Length != 0) hash ^= ExitDateTime.GetHashCode();
    if (VisitDurationMinutes != 0) hash ^= VisitDurationMinutes.GetHashCode();
    if (TimeZone.Length != 0) hash ^= TimeZone.GetHashCode();
    if (activeUsersCount_ != null) hash ^= ActiveUsersCount.GetHashCode();
    if (inActiveUsersCount_ != null) hash ^= InActiveUsersCount.GetHashCode();
    if (Connection != global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.Connection.ConnWireless) hash ^= Connection.GetHashCode();
    // Unknown fields join the hash so it stays consistent with Equals, which compares them.
    if (_unknownFields != null) {
      hash ^= _unknownFields.GetHashCode();
    }
    return hash;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override string ToString() {
    // Renders the message as diagnostic JSON through its descriptor; the class's DebuggerDisplay
    // shows this same text.
    return global::Google.Protobuf.JsonFormatter.ToDiagnosticString(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void WriteTo(global::Google.Protobuf.CodedOutputStream output) {
    // Hands off to the library, which calls InternalWriteTo below with a buffered WriteContext.
    output.WriteRawMessage(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  void global::Google.Protobuf.IBufferMessage.InternalWriteTo(ref global::Google.Protobuf.WriteContext output) {
    // Writes each field only when it differs from its default, tag first, then the value. Fields
    // go out in number order 1 to 15, with unknown fields last.
    if (PresenceEventType != UserPresenceEventType.UserEntryEvent) {
      output.WriteRawTag(8);
      output.WriteEnum((int) PresenceEventType);
    }
    if (WasInActive != false) {
      output.WriteRawTag(16);
      output.WriteBool(WasInActive);
    }
    if (user_ != null) {
      // 26 = 3<<3|2, field 3 as a length-delimited message: WriteMessage emits the nested size and
      // then the nested bytes.
      output.WriteRawTag(26);
      output.WriteMessage(User);
    }
    if (location_ != null) {
      output.WriteRawTag(34);
      output.WriteMessage(Location);
    }
    if (RawUserId.Length != 0) {
      // 42 = 5<<3|2; strings are length-prefixed UTF-8 bytes.
      output.WriteRawTag(42);
      output.WriteString(RawUserId);
    }
    if (VisitId.Length != 0) {
      output.WriteRawTag(50);
      output.WriteString(VisitId);
    }
    if (EntryTimestamp != 0L) {
      // 56 = 7<<3|0; int64 values, negative ones included, are written as varints.
      output.WriteRawTag(56);
      output.WriteInt64(EntryTimestamp);
    }
    if (EntryDateTime.Length != 0) {
      output.WriteRawTag(66);
      output.WriteString(EntryDateTime);
    }
    if (ExitTimestamp != 0L) {
      output.WriteRawTag(72);
      output.WriteInt64(ExitTimestamp);
    }
    if (ExitDateTime.Length != 0) {
      output.WriteRawTag(82);
      output.WriteString(ExitDateTime);
    }
    if (VisitDurationMinutes != 0) {
      output.WriteRawTag(88);
      output.WriteInt32(VisitDurationMinutes);
    }
    if (TimeZone.Length != 0) {
      output.WriteRawTag(98);
      output.WriteString(TimeZone);
    }
    if (activeUsersCount_ != null) {
      // 106 = 13<<3|2 and 114 = 14<<3|2 below: both count messages share one type but are told
      // apart only by field number.
      output.WriteRawTag(106);
      output.WriteMessage(ActiveUsersCount);
    }
    if (inActiveUsersCount_ != null) {
      output.WriteRawTag(114);
      output.WriteMessage(InActiveUsersCount);
    }
    if (Connection != global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.Connection.ConnWireless) {
      // 120 = 15<<3|0, the largest tag here. Every tag in this message stays below 128 and so fits
      // in one byte, which the 1 + terms in CalculateSize rely on.
      output.WriteRawTag(120);
      output.WriteEnum((int) Connection);
    }
    if (_unknownFields != null) {
      // Unknown fields are written back as they were read, after all known fields.
      _unknownFields.WriteTo(ref output);
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public int CalculateSize() {
    // Must return exactly the number of bytes InternalWriteTo emits, using the same default tests,
    // because a parent's length prefix comes from it. With PresenceEventType = UserExitEvent (1)
    // and VisitDurationMinutes = 300 and all else default, the total is (1+1) + (1+2) = 5. That is
    // because 300 needs two seven-bit varint groups.
    int size = 0;
    if (PresenceEventType != UserPresenceEventType.UserEntryEvent) {
      size += 1 + global::Google.Protobuf.CodedOutputStream.ComputeEnumSize((int) PresenceEventType);
    }
    if (WasInActive != false) {
      // Tag byte plus one byte for the bool's varint value.
      size += 1 + 1;
    }
    if (user_ != null) {
      // ComputeMessageSize counts the nested length prefix as well as the nested message's own
      // CalculateSize.
      size += 1 + global::Google.Protobuf.CodedOutputStream.ComputeMessageSize(User);
    }
    if (location_ != null) {
      size += 1 + global::Google.Protobuf.CodedOutputStream.ComputeMessageSize(Location);
    }
    if (RawUserId.Length != 0) {
      // ComputeStringSize counts UTF-8 bytes plus their length prefix, so a three-letter ASCII id
      // costs 1 + 1 + 3 = 5 bytes.
      size += 1 + global::Google.Protobuf.CodedOutputStream.ComputeStringSize(RawUserId);
    }
    if (VisitId.Length != 0) {
      size += 1 + global::Google.Protobuf.CodedOutputStream.ComputeStringSize(VisitId);
    }
    if (EntryTimestamp != 0L) {
      size += 1 + global::Google.Protobuf.CodedOutputStream.ComputeInt64Size(EntryTimestamp);
    }
    if (EntryDateTime.Length != 0) {
      size += 1 + global::Google.Protobuf.CodedOutputStream.ComputeStringSize(EntryDateTime);
    }
    if (ExitTimestamp != 0L) {
      size += 1 + global::Google.Protobuf.CodedOutputStream.ComputeInt64Size(ExitTimestamp);
    }
    if (ExitDateTime.Length != 0) {
      size += 1 + global::Google.Protobuf.CodedOutputStream.ComputeStringSize(ExitDateTime);
    }
    if (VisitDurationMinutes != 0) {
      // Negative int32 values are sign-extended to ten bytes, so a negative duration costs 11
      // bytes with its tag.
      size += 1 + global::Google.Protobuf.CodedOutputStream.ComputeInt32Size(VisitDurationMinutes);
    }
    if (TimeZone.Length != 0) {
      size += 1 + global::Google.Protobuf.CodedOutputStream.ComputeStringSize(TimeZone);
    }
    if (activeUsersCount_ != null) {
      size += 1 + global::Google.Protobuf.CodedOutputStream.ComputeMessageSize(ActiveUsersCount);
    }
    if (inActiveUsersCount_ != null) {
      size += 1 + global::Google.Protobuf.CodedOutputStream.ComputeMessageSize(InActiveUsersCount);
    }
    if (Connection != global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.Connection.ConnWireless) {
      size += 1 + global::Google.Protobuf.CodedOutputStream.ComputeEnumSize((int) Connection);
    }
    if (_unknownFields != null) {
      // No 1 + here: the unknown set's size already includes its own tags.
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void MergeFrom(UserPresence other) {
    // A null source is ignored rather than rejected.
    if (other == null) {
      return;
    }
    // Scalars and strings are copied only when the source holds a non-default value, so a merge
    // never resets a field. If this VisitId is v1 and the source's is empty, VisitId stays v1.
    if (other.PresenceEventType != UserPresenceEventType.UserEntryEvent) {
      PresenceEventType = other.PresenceEventType;
    }
    if (other.WasInActive != false) {
      WasInActive = other.WasInActive;
    }
    // Nested messages merge field by field instead of being replaced. A missing target is created
    // first, so the source's object reference is never stored in this message.
    if (other.user_ != null) {
      if (user_ == null) {
        User = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.User();
      }
      User.MergeFrom(other.User);
    }
    if (other.location_ != null) {
      if (location_ == null) {
        Location = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.Location();
      }
      Location.MergeFrom(other.Location);
    }
    if (other.RawUserId.Length != 0) {
      RawUserId = other.RawUserId;
    }
    if (other.VisitId.Length != 0) {
      VisitId = other.VisitId;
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
    if (other.VisitDurationMinutes != 0) {
      VisitDurationMinutes = other.VisitDurationMinutes;
    }
    if (other.TimeZone.Length != 0) {
      TimeZone = other.TimeZone;
    }
    // Counts follow the nested-merge path, so a zero count in the source leaves the target's value
    // in place, per UserCount.MergeFrom.
    if (other.activeUsersCount_ != null) {
      if (activeUsersCount_ == null) {
        ActiveUsersCount = new Types.UserCount();
      }
      ActiveUsersCount.MergeFrom(other.ActiveUsersCount);
    }
    if (other.inActiveUsersCount_ != null) {
      if (inActiveUsersCount_ == null) {
        InActiveUsersCount = new Types.UserCount();
      }
      InActiveUsersCount.MergeFrom(other.InActiveUsersCount);
    }
    // Connection follows the scalar rule: a source saying ConnWireless cannot overwrite ConnWired
    // here.
    if (other.Connection != global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.Connection.ConnWireless) {
      Connection = other.Connection;
    }
    // The source's unknown fields are added to this message's set, which is created if this
    // message had none.
    _unknownFields = global::Google.Protobuf.UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void MergeFrom(global::Google.Protobuf.CodedInputStream input) {
    // Parses into this instance through InternalMergeFrom. Fields absent from the input keep their
    // current values, so calling this on a populated message merges rather than replaces.
    input.ReadRawMessage(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  void global::Google.Protobuf.IBufferMessage.InternalMergeFrom(ref global::Google.Protobuf.ParseContext input) {
    uint tag;
    // Reads tags until ReadTag returns 0, which marks the end of the input or of the current
    // length-limited message.
    while ((tag = input.ReadTag()) != 0) {
      // Wire type 4 is an end-group marker. Returning here stops at the group's end when this
      // message is read as a group, leaving the caller's remaining fields unread.
      if ((tag & 7) == 4) {
        return;
      }
      switch (tag) {
        default:
          // Unmatched tags are kept rather than dropped, including a known number sent with
          // another wire type, such as field 1 arriving length-delimited as tag 10.
          _unknownFields = global::Google.Protobuf.UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
          break;
        case 8: {
          // The raw number is cast without a range check, so a value such as 7 that
          // UserPresenceEventType does not name is kept as is and written back out.
          PresenceEventType = (global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.UserPresenceEventType) input.ReadEnum();
          break;
        }
        case 16: {
          WasInActive = input.ReadBool();
          break;
        }
        case 26: {
          // A second occurrence of field 3 merges into the User already read instead of replacing
          // it, as the wire format requires for embedded messages.
          if (user_ == null) {
            User = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.User();
          }
          input.ReadMessage(User);
          break;
        }
        case 34: {
          if (location_ == null) {
            Location = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.Location();
          }
          input.ReadMessage(Location);
          break;
        }
        case 42: {
          // For scalars and strings the last occurrence wins, overwriting any earlier value.
          RawUserId = input.ReadString();
          break;
        }
        case 50: {
          VisitId = input.ReadString();
          break;
        }
        case 56: {
          EntryTimestamp = input.ReadInt64();
          break;
        }
        case 66: {
          EntryDateTime = input.ReadString();
          break;
        }
        case 72: {
          ExitTimestamp = input.ReadInt64();
          break;
        }
        case 82: {
          ExitDateTime = input.ReadString();
          break;
        }
        case 88: {
          VisitDurationMinutes = input.ReadInt32();
          break;
        }
        case 98: {
          TimeZone = input.ReadString();
          break;
        }
        case 106: {
          if (activeUsersCount_ == null) {
            ActiveUsersCount = new Types.UserCount();
          }
          input.ReadMessage(ActiveUsersCount);
          break;
        }
        case 114: {
          if (inActiveUsersCount_ == null) {
            InActiveUsersCount = new Types.UserCount();
          }
          input.ReadMessage(InActiveUsersCount);
          break;
        }
        case 120: {
          // Same unchecked cast as field 1: an unnamed connection number survives and is
          // re-encoded because it differs from ConnWireless.
          Connection = (global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.Connection) input.ReadEnum();
          break;
        }
      }
    }
  }

  /// <summary>
  /// Holds message types nested under UserPresence; the count message is reached as
  /// UserPresence.Types.UserCount.
  /// </summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public static class Types {
    /// <summary>
    /// Three 32-bit counts with the same zero-is-absent handling as the outer message. Nothing here
    /// ties TotalUsers to the other two; each count is stored and sent as given.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
    public sealed class UserCount : global::Google.Protobuf.IMessage<UserCount>, global::Google.Protobuf.IMessage, global::System.IEquatable<UserCount>, global::Google.Protobuf.IDeepCloneable<UserCount>, global::Google.Protobuf.IBufferMessage {
      private static readonly global::Google.Protobuf.MessageParser<UserCount> _parser = new global::Google.Protobuf.MessageParser<UserCount>(() => new UserCount());
      private global::Google.Protobuf.UnknownFieldSet _unknownFields;

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      public static global::Google.Protobuf.MessageParser<UserCount> Parser { get { return _parser; } }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      public static global::Google.Protobuf.Reflection.MessageDescriptor Descriptor {
        // Found as the first nested type in UserPresence's descriptor, so that position must match
        // the declaration there.
        get { return global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.UserPresence.Descriptor.NestedTypes[0]; }
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      global::Google.Protobuf.Reflection.MessageDescriptor global::Google.Protobuf.IMessage.Descriptor {
        get { return Descriptor; }
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      public UserCount() {
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      public UserCount(UserCount other) : this() {
        // All three fields are ints, so these assignments give a copy independent of the source.
        usersWithUserId_ = other.usersWithUserId_;
        usersWithoutUserId_ = other.usersWithoutUserId_;
        totalUsers_ = other.totalUsers_;
        _unknownFields = global::Google.Protobuf.UnknownFieldSet.Clone(other._unknownFields);
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      public UserCount Clone() {
        return new UserCount(this);
      }

      /// <summary>
      /// Fields 1, 2 and 3 are varints, giving tags 8, 16 and 24.
      /// </summary>
      public const int UsersWithUserIdFieldNumber = 1;
      private int usersWithUserId_;
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      public int UsersWithUserId {
        get { return usersWithUserId_; }
        set { usersWithUserId_ = value; }
      }

      public const int UsersWithoutUserIdFieldNumber = 2;
      private int usersWithoutUserId_;
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      public int UsersWithoutUserId {
        get { return usersWithoutUserId_; }
        set { usersWithoutUserId_ = value; }
      }

      public const int TotalUsersFieldNumber = 3;
      private int totalUsers_;
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      public int TotalUsers {
        get { return totalUsers_; }
        set { totalUsers_ = value; }
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      public override bool Equals(object other) {
        return Equals(other as UserCount);
      }
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      public bool Equals(UserCount other) {
        if (ReferenceEquals(other, null)) {
          return false;
        }
        if (ReferenceEquals(other, this)) {
          return true;
        }
        if (UsersWithUserId != other.UsersWithUserId) return false;
        if (UsersWithoutUserId != other.UsersWithoutUserId) return false;
        if (TotalUsers != other.TotalUsers) return false;
        // Unknown fields take part in equality, as in the outer message.
        return Equals(_unknownFields, other._unknownFields);
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      public override int GetHashCode() {
        // XORs in only non-zero counts, so an explicit 0 hashes like an absent count, matching
        // Equals.
        int hash = 1;
        if (UsersWithUserId != 0) hash ^= UsersWithUserId.GetHashCode();
        if (UsersWithoutUserId != 0) hash ^= UsersWithoutUserId.GetHashCode();
        if (TotalUsers != 0) hash ^= TotalUsers.GetHashCode();
        if (_unknownFields != null) {
          hash ^= _unknownFields.GetHashCode();
        }
        return hash;
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      public override string ToString() {
        return global::Google.Protobuf.JsonFormatter.ToDiagnosticString(this);
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      public void WriteTo(global::Google.Protobuf.CodedOutputStream output) {
        output.WriteRawMessage(this);
      }
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      void global::Google.Protobuf.IBufferMessage.InternalWriteTo(ref global::Google.Protobuf.WriteContext output) {
        // Skips zero counts. With UsersWithUserId = 5 and the rest zero, the output is the two
        // bytes 8 and 5.
        if (UsersWithUserId != 0) {
          output.WriteRawTag(8);
          output.WriteInt32(UsersWithUserId);
        }
        if (UsersWithoutUserId != 0) {
          output.WriteRawTag(16);
          output.WriteInt32(UsersWithoutUserId);
        }
        if (TotalUsers != 0) {
          output.WriteRawTag(24);
          output.WriteInt32(TotalUsers);
        }
        if (_unknownFields != null) {
          _unknownFields.WriteTo(ref output);
        }
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      public int CalculateSize() {
        // Mirrors InternalWriteTo: the example with UsersWithUserId = 5 gives 1 + 1 = 2.
        int size = 0;
        if (UsersWithUserId != 0) {
          size += 1 + global::Google.Protobuf.CodedOutputStream.ComputeInt32Size(UsersWithUserId);
        }
        if (UsersWithoutUserId != 0) {
          size += 1 + global::Google.Protobuf.CodedOutputStream.ComputeInt32Size(UsersWithoutUserId);
        }
        if (TotalUsers != 0) {
          size += 1 + global::Google.Protobuf.CodedOutputStream.ComputeInt32Size(TotalUsers);
        }
        if (_unknownFields != null) {
          size += _unknownFields.CalculateSize();
        }
        return size;
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      public void MergeFrom(UserCount other) {
        // A null source is ignored, and zero counts are not copied: if this TotalUsers is 4 and
        // the source's is 0, it stays 4.
        if (other == null) {
          return;
        }
        if (other.UsersWithUserId != 0) {
          UsersWithUserId = other.UsersWithUserId;
        }
        if (other.UsersWithoutUserId != 0) {
          UsersWithoutUserId = other.UsersWithoutUserId;
        }
        if (other.TotalUsers != 0) {
          TotalUsers = other.TotalUsers;
        }
        _unknownFields = global::Google.Protobuf.UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      public void MergeFrom(global::Google.Protobuf.CodedInputStream input) {
        input.ReadRawMessage(this);
      }
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      void global::Google.Protobuf.IBufferMessage.InternalMergeFrom(ref global::Google.Protobuf.ParseContext input) {
        uint tag;
        while ((tag = input.ReadTag()) != 0) {
          // End-group tag ends this message's read, as in the outer parser.
          if ((tag & 7) == 4) {
            return;
          }
          switch (tag) {
            default:
              // Unrecognised tags are stored for re-encoding rather than dropped.
              _unknownFields = global::Google.Protobuf.UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
              break;
            case 8:
              // Repeated occurrences of a count overwrite, so the last value read wins.
              UsersWithUserId = input.ReadInt32();
              break;
            case 16:
              UsersWithoutUserId = input.ReadInt32();
              break;
            case 24:
              TotalUsers = input.ReadInt32();
              break;
          }
        }
      }

    }

  }
}
