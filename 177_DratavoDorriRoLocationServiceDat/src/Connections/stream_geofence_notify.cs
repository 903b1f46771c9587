/*
 * Holds a geofence notification message with explicit field presence and converts it to and from
 * the protobuf wire format. Parsing enters through Parser or MergeFrom(CodedInputStream) into
 * InternalMergeFrom, and writing enters through WriteTo into InternalWriteTo, with CalculateSize
 * matching the written length. Presence of the three value-typed fields is kept in bits of
 * _hasBits0. The string and bytes fields count as present when their backing field is non-null,
 * and StaEthMac when its reference is set. Getters fall back to fixed defaults when a field is
 * absent, and only present fields are written, hashed or merged.
 */
namespace Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Position.Connections;

using Google.Protobuf;
using System;
using System.Diagnostics;

[DebuggerDisplay("{ToString(),nq}")]
internal sealed class stream_geofence_notify : IMessage<stream_geofence_notify>, IBufferMessage
{
    private static readonly MessageParser<stream_geofence_notify> _parser = new(() => new stream_geofence_notify());
    private UnknownFieldSet _unknownFields;
    /// <summary>
    /// Presence bits are 1 for GeofenceEvent, 2 for Associated and 4 for DwellTime; e.g. a value of
    /// 6 means Associated and DwellTime are set but GeofenceEvent is not.
    /// </summary>
    private int _hasBits0;

    [DebuggerNonUserCode]
    public static MessageParser<stream_geofence_notify> Parser { get { return _parser; } }

    [DebuggerNonUserCode]
    public static Google.Protobuf.Reflection.MessageDescriptor Descriptor
    {
        // Takes the message type at index 3 of LocationReflection's descriptor, so the result
        // depends on this message's position there.
        get { return LocationReflection.Descriptor.MessageTypes[3]; }
    }

    [DebuggerNonUserCode]
    Google.Protobuf.Reflection.MessageDescriptor IMessage.Descriptor
    {
        get { return Descriptor; }
    }

    [DebuggerNonUserCode]
    public stream_geofence_notify()
    {
    }

    [DebuggerNonUserCode]
    public stream_geofence_notify(stream_geofence_notify other) : this()
    {
        // The presence bits are copied with the values, so the copy reports the same Has flags.
        // StaEthMac is cloned so the copy owns its own nested message, while the other fields are
        // assigned directly.
        _hasBits0 = other._hasBits0;
        geofenceEvent_ = other.geofenceEvent_;
        geofenceId_ = other.geofenceId_;
        geofenceName_ = other.geofenceName_;
        staEthMac_ = other.staEthMac_ != null ? other.staEthMac_.Clone() : null;
        associated_ = other.associated_;
        dwellTime_ = other.dwellTime_;
        hashedStaEthMac_ = other.hashedStaEthMac_;
        _unknownFields = Google.Protobuf.UnknownFieldSet.Clone(other._unknownFields);
    }

    [DebuggerNonUserCode]
    public stream_geofence_notify Clone()
    {
        return new stream_geofence_notify(this);
    }

    public const int GeofenceEventFieldNumber = 1;
    /// <summary>
    /// The getter returns this while bit 1 is clear, so an unset event reads as ZoneIn, the same as
    /// one explicitly set to it; only HasGeofenceEvent tells them apart.
    /// </summary>
    private static readonly zone_event GeofenceEventDefaultValue = zone_event.ZoneIn;

    private zone_event geofenceEvent_;
    [DebuggerNonUserCode]
    public zone_event GeofenceEvent
    {
        get { if ((_hasBits0 & 1) != 0) { return geofenceEvent_; } else { return GeofenceEventDefaultValue; } }
        set
        {
            // Any assignment, including the default value, marks the field present, so it will be
            // serialized.
            _hasBits0 |= 1;
            geofenceEvent_ = value;
        }
    }
    [DebuggerNonUserCode]
    public bool HasGeofenceEvent
    {
        get { return (_hasBits0 & 1) != 0; }
    }
    [DebuggerNonUserCode]
    public void ClearGeofenceEvent()
    {
        // Only the bit is cleared; the stored value stays, but the getter ignores it until the
        // next set.
        _hasBits0 &= ~1;
    }

    public const int GeofenceIdFieldNumber = 2;
    private static readonly Google.Protobuf.ByteString GeofenceIdDefaultValue = Google.Protobuf.ByteString.Empty;

    private Google.Protobuf.ByteString geofenceId_;
    [DebuggerNonUserCode]
    public Google.Protobuf.ByteString GeofenceId
    {
        // A null backing field means absent, and the getter then returns the empty default instead
        // of null.
        get { return geofenceId_ ?? GeofenceIdDefaultValue; }
        set
        {
            // Null is rejected here; to make the field absent again, use ClearGeofenceId.
            geofenceId_ = Google.Protobuf.ProtoPreconditions.CheckNotNull(value, nameof(value));
        }
    }
    [DebuggerNonUserCode]
    public bool HasGeofenceId
    {
        get { return geofenceId_ != null; }
    }
    [DebuggerNonUserCode]
    public void ClearGeofenceId()
    {
        geofenceId_ = null;
    }

    public const int GeofenceNameFieldNumber = 3;
    private static readonly string GeofenceNameDefaultValue = "";

    private string geofenceName_;
    [DebuggerNonUserCode]
    public string GeofenceName
    {
        get { return geofenceName_ ?? GeofenceNameDefaultValue; }
        set
        {
            geofenceName_ = Google.Protobuf.ProtoPreconditions.CheckNotNull(value, nameof(value));
        }
    }
    [DebuggerNonUserCode]
    public bool HasGeofenceName
    {
        get { return geofenceName_ != null; }
    }
    [DebuggerNonUserCode]
    public void ClearGeofenceName()
    {
        geofenceName_ = null;
    }

    public const int StaEthMacFieldNumber = 4;
    /// <summary>
    /// This field has no Has flag or default value. It counts as present when the reference is
    /// non-null, and the setter accepts null, which removes it.
    /// </summary>
    private mac_address staEthMac_;
    [DebuggerNonUserCode]
    public mac_address StaEthMac
    {
        get { return staEthMac_; }
        set
        {
            staEthMac_ = value;
        }
    }

    public const int AssociatedFieldNumber = 5;
    private static readonly bool AssociatedDefaultValue = false;

    private bool associated_;
    [DebuggerNonUserCode]
    public bool Associated
    {
        // Same pattern as GeofenceEvent but with bit 2, so an unset value reads as false.
        get { if ((_hasBits0 & 2) != 0) { return associated_; } else { return AssociatedDefaultValue; } }
        set
        {
            _hasBits0 |= 2;
            associated_ = value;
        }
    }
    [DebuggerNonUserCode]
    public bool HasAssociated
    {
        get { return (_hasBits0 & 2) != 0; }
    }
    [DebuggerNonUserCode]
    public void ClearAssociated()
    {
        _hasBits0 &= ~2;
    }

    public const int DwellTimeFieldNumber = 6;
    private static readonly uint DwellTimeDefaultValue = 0;

    private uint dwellTime_;
    [DebuggerNonUserCode]
    public uint DwellTime
    {
        get { if ((_hasBits0 & 4) != 0) { return dwellTime_; } else { return DwellTimeDefaultValue; } }
        set
        {
            _hasBits0 |= 4;
            dwellTime_ = value;
        }
    }
    [DebuggerNonUserCode]
    public bool HasDwellTime
    {
        get { return (_hasBits0 & 4) != 0; }
    }
    [DebuggerNonUserCode]
    public void ClearDwellTime()
    {
        _hasBits0 &= ~4;
    }

    public const int HashedStaEthMacFieldNumber = 7;
    private static readonly string HashedStaEthMacDefaultValue = "";

    private string hashedStaEthMac_;
    [DebuggerNonUserCode]
    public string HashedStaEthMac
    {
        get { return hashedStaEthMac_ ?? HashedStaEthMacDefaultValue; }
        set
        {
            hashedStaEthMac_ = Google.Protobuf.ProtoPreconditions.CheckNotNull(value, nameof(value));
        }
    }
    [DebuggerNonUserCode]
    public bool HasHashedStaEthMac
    {
        get { return hashedStaEthMac_ != null; }
    }
    [DebuggerNonUserCode]
    public void ClearHashedStaEthMac()
    {
        hashedStaEthMac_ = null;
    }

    [DebuggerNonUserCode]
    public override bool Equals(object other)
    {
        return Equals(other as stream_geofence_notify);
    }

    [DebuggerNonUserCode]
    public bool Equals(stream_geofence_notify other)
    {
        if (other is null)
        {
            return false;
        }

        if (ReferenceEquals(other, this))
        {
            return true;
        }

        // Fields are compared through the getters, so an absent field equals one set to its
        // default; for example, Associated unset and Associated = false both read false.
        if (GeofenceEvent != other.GeofenceEvent) return false;
        if (GeofenceId != other.GeofenceId) return false;
        if (GeofenceName != other.GeofenceName) return false;
        // object.Equals handles either side being null; otherwise it defers to the nested
        // message's Equals.
        if (!object.Equals(StaEthMac, other.StaEthMac)) return false;
        if (Associated != other.Associated) return false;
        if (DwellTime != other.DwellTime) return false;
        if (HashedStaEthMac != other.HashedStaEthMac) return false;
        return Equals(_unknownFields, other._unknownFields);
    }

    [DebuggerNonUserCode]
    public override int GetHashCode()
    {
        int hash = 1;
        // Only present fields contribute, so presence, not just value, affects the hash.
        if (HasGeofenceEvent) hash ^= GeofenceEvent.GetHashCode();
        if (HasGeofenceId) hash ^= GeofenceId.GetHashCode();
        if (HasGeofenceName) hash ^= GeofenceName.GetHashCode();
        if (staEthMac_ is not null) hash ^= StaEthMac.GetHashCode();
        if (HasAssociated) hash ^= Associated.GetHashCode();
        if (HasDwellTime) hash ^= DwellTime.GetHashCode();
        if (HasHashedStaEthMac) hash ^= HashedStaEthMac.GetHashCode();
        if (_unknownFields is not null)
        {
            hash ^= _unknownFields.GetHashCode();
        }
        return hash;
    }

    [DebuggerNonUserCode]
    public override string ToString()
    {
        return Google.Protobuf.JsonFormatter.ToDiagnosticString(this);
    }

    [DebuggerNonUserCode]
    public void WriteTo(Google.Protobuf.CodedOutputStream output)
    {
        output.WriteRawMessage(this);
    }

    [DebuggerNonUserCode]
    void IBufferMessage.InternalWriteTo(ref Google.Protobuf.WriteContext output)
    {
        // Each present field gets a one-byte tag, (field << 3) | wire type: 8 = (1 << 3) | 0 for
        // the varint enum, 34 = (4 << 3) | 2 for the nested StaEthMac, 58 = (7 << 3) | 2 for
        // HashedStaEthMac.
        if (HasGeofenceEvent)
        {
            output.WriteRawTag(8);
            output.WriteEnum((int)GeofenceEvent);
        }
        if (HasGeofenceId)
        {
            output.WriteRawTag(18);
            output.WriteBytes(GeofenceId);
        }
        if (HasGeofenceName)
        {
            output.WriteRawTag(26);
            output.WriteString(GeofenceName);
        }
        if (staEthMac_ is not null)
        {
            output.WriteRawTag(34);
            // WriteMessage puts the nested message's length before its bytes, as a
            // length-delimited field requires.
            output.WriteMessage(StaEthMac);
        }
        if (HasAssociated)
        {
            output.WriteRawTag(40);
            output.WriteBool(Associated);
        }
        if (HasDwellTime)
        {
            output.WriteRawTag(48);
            output.WriteUInt32(DwellTime);
        }
        if (HasHashedStaEthMac)
        {
            output.WriteRawTag(58);
            output.WriteString(HashedStaEthMac);
        }
        if (_unknownFields is not null)
        {
            _unknownFields.WriteTo(ref output);
        }
    }

    [DebuggerNonUserCode]
    public int CalculateSize()
    {
        int size = 0;
        if (HasGeofenceEvent)
        {
            size += 1 + Google.Protobuf.CodedOutputStream.ComputeEnumSize((int)GeofenceEvent);
        }
        if (HasGeofenceId)
        {
            size += 1 + Google.Protobuf.CodedOutputStream.ComputeBytesSize(GeofenceId);
        }
        if (HasGeofenceName)
        {
            size += 1 + Google.Protobuf.CodedOutputStream.ComputeStringSize(GeofenceName);
        }
        if (staEthMac_ is not null)
        {
            // ComputeMessageSize already counts the nested message's length prefix, so only the
            // tag byte is added.
            size += 1 + Google.Protobuf.CodedOutputStream.ComputeMessageSize(StaEthMac);
        }
        if (HasAssociated)
        {
            // One tag byte plus one byte, because a bool is encoded as a single-byte varint 0 or
            // 1.
            size += 1 + 1;
        }
        if (HasDwellTime)
        {
            size += 1 + Google.Protobuf.CodedOutputStream.ComputeUInt32Size(DwellTime);
        }
        if (HasHashedStaEthMac)
        {
            size += 1 + Google.Protobuf.CodedOutputStream.ComputeStringSize(HashedStaEthMac);
        }
        if (_unknownFields is not null)
        {
            size += _unknownFields.CalculateSize();
        }
        return size;
    }

    [DebuggerNonUserCode]
    public void MergeFrom(stream_geofence_notify other)
    {
        if (other is null)
        {
            return;
        }
        if (other.HasGeofenceEvent)
        {
            GeofenceEvent = other.GeofenceEvent;
        }
        if (other.HasGeofenceId)
        {
            GeofenceId = other.GeofenceId;
        }
        if (other.HasGeofenceName)
        {
            GeofenceName = other.GeofenceName;
        }
        // The nested message is merged field by field into the existing one, which is created
        // first if absent, instead of being replaced.
        if (other.staEthMac_ is not null)
        {
            if (staEthMac_ is null)
            {
                StaEthMac = new mac_address();
            }
            StaEthMac.MergeFrom(other.StaEthMac);
        }
        if (other.HasAssociated)
        {
            Associated = other.Associated;
        }
        if (other.HasDwellTime)
        {
            DwellTime = other.DwellTime;
        }
        if (other.HasHashedStaEthMac)
        {
            HashedStaEthMac = other.HashedStaEthMac;
        }
        _unknownFields = Google.Protobuf.UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [DebuggerNonUserCode]
    public void MergeFrom(Google.Protobuf.CodedInputStream input)
    {
        input.ReadRawMessage(this);
    }

    [DebuggerNonUserCode]
    void IBufferMessage.InternalMergeFrom(ref Google.Protobuf.ParseContext input)
    {
        uint tag;
        while ((tag = input.ReadTag()) != 0)
        {
            // Wire type 4 in the low three bits closes a group, so parsing stops with the fields
            // read so far kept.
            if ((tag & 7) == 4)
            {
                // Abort on any end group tag.
                return;
            }
            switch (tag)
            {
                // Unmatched tags, including a known field number with an unexpected wire type, are
                // kept as unknown fields.
                default:
                    _unknownFields = Google.Protobuf.UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
                case 8:
                {
                    // The integer is cast without a range check, so any number read is stored
                    // as-is and marks the field present.
                    GeofenceEvent = (zone_event)input.ReadEnum();
                    break;
                }
                case 18:
                {
                    GeofenceId = input.ReadBytes();
                    break;
                }
                case 26:
                {
                    GeofenceName = input.ReadString();
                    break;
                }
                case 34:
                {
                    // A second occurrence of tag 34 merges into the StaEthMac already read instead
                    // of replacing it.
                    if (staEthMac_ is null)
                    {
                        StaEthMac = new mac_address();
                    }
                    input.ReadMessage(StaEthMac);
                    break;
                }
                case 40:
                {
                    Associated = input.ReadBool();
                    break;
                }
                case 48:
                {
                    // Setting through the property sets presence bit 4 as well as storing the
                    // value.
                    DwellTime = input.ReadUInt32();
                    break;
                }
                case 58:
                {
                    HashedStaEthMac = input.ReadString();
                    break;
                }
            }
        }
    }
}
