/*
 * Holds one Aruba response message with five proto3-style scalar fields and converts it to and
 * from the protobuf wire format. Parsing enters through Parser or MergeFrom(CodedInputStream),
 * which hand off to InternalMergeFrom. Writing enters through WriteTo, which hands off to
 * InternalWriteTo, and CalculateSize gives the matching byte count. Fields equal to their defaults
 * (empty string, empty bytes, zero) are never written and never copied by MergeFrom, so an empty
 * value cannot be told apart from an absent one. Unrecognized tags are kept in _unknownFields and
 * written back out.
 */
namespace Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Position.Connections;

using Google.Protobuf;
using Google.Protobuf.Reflection;
using System.Diagnostics;

[DebuggerDisplay("{ToString(),nq}")]
public sealed class ArubaResponse : IMessage<ArubaResponse>, IBufferMessage
{
    /// <summary>
    /// Shared parser whose factory gives each parse a fresh, empty instance to merge into.
    /// </summary>
    private static readonly MessageParser<ArubaResponse> _parser = new(() => new ArubaResponse());
    /// <summary>
    /// Stays null until an unrecognized field is read or merged in, which is why the hash, write
    /// and size code test it before use.
    /// </summary>
    private UnknownFieldSet _unknownFields;

    [DebuggerNonUserCode]
    public static MessageParser<ArubaResponse> Parser { get { return _parser; } }

    [DebuggerNonUserCode]
    public static MessageDescriptor Descriptor
    {
        // Index 0 because ArubaResponse is the only message type registered in ArubaReflection.
        get { return ArubaReflection.Descriptor.MessageTypes[0]; }
    }

    [DebuggerNonUserCode]
    MessageDescriptor IMessage.Descriptor
    {
        get { return Descriptor; }
    }

    [DebuggerNonUserCode]
    public ArubaResponse()
    {
    }

    [DebuggerNonUserCode]
    public ArubaResponse(ArubaResponse other) : this()
    {
        subject_ = other.subject_;
        data_ = other.data_;
        timestamp_ = other.timestamp_;
        customerId_ = other.customerId_;
        mspId_ = other.mspId_;
        // The other fields are assigned directly, while the unknown-field set is cloned so the
        // copy does not share it with the original.
        _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
    }

    [DebuggerNonUserCode]
    public ArubaResponse Clone()
    {
        return new ArubaResponse(this);
    }

    /// <summary>
    /// Numbering starts at 2, so tag 18 below is (2 &lt;&lt; 3) | 2, a length-delimited field 2.
    /// </summary>
    public const int SubjectFieldNumber = 2;
    private string subject_ = "";

    [DebuggerNonUserCode]
    public string Subject
    {
        get { return subject_; }
        set
        {
            // Null is rejected with an exception instead of being stored, which keeps the string
            // fields non-null for the Length checks in GetHashCode, CalculateSize and
            // InternalWriteTo.
            subject_ = ProtoPreconditions.CheckNotNull(value, nameof(value));
        }
    }

    public const int DataFieldNumber = 3;
    private ByteString data_ = ByteString.Empty;

    [DebuggerNonUserCode]
    public ByteString Data
    {
        get { return data_; }
        set
        {
            data_ = ProtoPreconditions.CheckNotNull(value, nameof(value));
        }
    }

    public const int TimestampFieldNumber = 4;
    private long timestamp_;

    [DebuggerNonUserCode]
    public long Timestamp
    {
        get { return timestamp_; }
        set
        {
            timestamp_ = value;
        }
    }

    public const int CustomerIdFieldNumber = 5;
    private string customerId_ = "";

    [DebuggerNonUserCode]
    public string CustomerId
    {
        get { return customerId_; }
        set
        {
            customerId_ = ProtoPreconditions.CheckNotNull(value, nameof(value));
        }
    }

    public const int MspIdFieldNumber = 6;
    private string mspId_ = "";

    [DebuggerNonUserCode]
    public string MspId
    {
        get { return mspId_; }
        set
        {
            mspId_ = ProtoPreconditions.CheckNotNull(value, nameof(value));
        }
    }

    [DebuggerNonUserCode]
    public override bool Equals(object other)
    {
        return Equals(other as ArubaResponse);
    }

    [DebuggerNonUserCode]
    public bool Equals(ArubaResponse other)
    {
        if (other is null)
        {
            return false;
        }

        if (ReferenceEquals(other, this))
        {
            return true;
        }

        if (Subject != other.Subject) return false;
        // ByteString equality compares content, so two distinct buffers holding the same bytes are
        // equal.
        if (Data != other.Data) return false;
        if (Timestamp != other.Timestamp) return false;
        if (CustomerId != other.CustomerId) return false;
        if (MspId != other.MspId) return false;
        // Static object.Equals, so two null unknown-field sets count as equal.
        return Equals(_unknownFields, other._unknownFields);
    }

    [DebuggerNonUserCode]
    public override int GetHashCode()
    {
        // Only non-default fields are mixed in; for example, a message with only Timestamp = 5
        // hashes to 1 ^ 5 = 4.
        int hash = 1;
        if (Subject.Length != 0) hash ^= Subject.GetHashCode();
        if (Data.Length != 0) hash ^= Data.GetHashCode();
        if (Timestamp != 0L) hash ^= Timestamp.GetHashCode();
        if (CustomerId.Length != 0) hash ^= CustomerId.GetHashCode();
        if (MspId.Length != 0) hash ^= MspId.GetHashCode();
        if (_unknownFields != null)
        {
            hash ^= _unknownFields.GetHashCode();
        }
        return hash;
    }

    [DebuggerNonUserCode]
    public override string ToString()
    {
        return JsonFormatter.ToDiagnosticString(this);
    }

    [DebuggerNonUserCode]
    public void WriteTo(CodedOutputStream output)
    {
        output.WriteRawMessage(this);
    }

    [DebuggerNonUserCode]
    void IBufferMessage.InternalWriteTo(ref WriteContext output)
    {
        // Fields are written in field-number order and skipped when empty or zero. Each raw tag
        // byte is (field << 3) | wire type, e.g. 32 = (4 << 3) | 0 for the varint Timestamp and 42
        // = (5 << 3) | 2 for the length-delimited CustomerId.
        if (Subject.Length != 0)
        {
            output.WriteRawTag(18);
            output.WriteString(Subject);
        }
        if (Data.Length != 0)
        {
            output.WriteRawTag(26);
            output.WriteBytes(Data);
        }
        if (Timestamp != 0L)
        {
            output.WriteRawTag(32);
            output.WriteInt64(Timestamp);
        }
        if (CustomerId.Length != 0)
        {
            output.WriteRawTag(42);
            output.WriteString(CustomerId);
        }
        if (MspId.Length != 0)
        {
            output.WriteRawTag(50);
            output.WriteString(MspId);
        }
        if (_unknownFields != null)
        {
            _unknownFields.WriteTo(ref output);
        }
    }

    [DebuggerNonUserCode]
    public int CalculateSize()
    {
        // Each present field costs one tag byte plus its encoded value, because every tag here is
        // below 128 and fits in one varint byte. The skip conditions mirror InternalWriteTo, so
        // the total equals the written length.
        int size = 0;
        if (Subject.Length != 0)
        {
            size += 1 + CodedOutputStream.ComputeStringSize(Subject);
        }
        if (Data.Length != 0)
        {
            size += 1 + CodedOutputStream.ComputeBytesSize(Data);
        }
        if (Timestamp != 0L)
        {
            size += 1 + CodedOutputStream.ComputeInt64Size(Timestamp);
        }
        if (CustomerId.Length != 0)
        {
            size += 1 + CodedOutputStream.ComputeStringSize(CustomerId);
        }
        if (MspId.Length != 0)
        {
            size += 1 + CodedOutputStream.ComputeStringSize(MspId);
        }
        if (_unknownFields != null)
        {
            size += _unknownFields.CalculateSize();
        }
        return size;
    }

    [DebuggerNonUserCode]
    public void MergeFrom(ArubaResponse other)
    {
        if (other == null)
        {
            return;
        }
        // Only non-default values overwrite, so merging a message with an empty Subject keeps this
        // instance's Subject.
        if (other.Subject.Length != 0)
        {
            Subject = other.Subject;
        }
        if (other.Data.Length != 0)
        {
            Data = other.Data;
        }
        if (other.Timestamp != 0L)
        {
            Timestamp = other.Timestamp;
        }
        if (other.CustomerId.Length != 0)
        {
            CustomerId = other.CustomerId;
        }
        if (other.MspId.Length != 0)
        {
            MspId = other.MspId;
        }
        _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [DebuggerNonUserCode]
    public void MergeFrom(CodedInputStream input)
    {
        input.ReadRawMessage(this);
    }

    [DebuggerNonUserCode]
    void IBufferMessage.InternalMergeFrom(ref ParseContext input)
    {
        uint tag;
        while ((tag = input.ReadTag()) != 0)
        {
            // The low three bits of a tag hold the wire type, and type 4 closes a group, so
            // parsing stops there and keeps the fields already read.
            if ((tag & 7) == 4)
            {
                // Abort on any end group tag.
                return;
            }
            switch (tag)
            {
                // Any tag not matched below is preserved as an unknown field rather than causing a
                // failure. This includes a known field number arriving with an unexpected wire
                // type, such as 16 for field 2 as a varint.
                default:
                    _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
                case 18:
                {
                    // If a tag occurs more than once, each later occurrence overwrites the earlier
                    // value, so the last one wins.
                    Subject = input.ReadString();
                    break;
                }
                case 26:
                {
                    Data = input.ReadBytes();
                    break;
                }
                case 32:
                {
                    Timestamp = input.ReadInt64();
                    break;
                }
                case 42:
                {
                    CustomerId = input.ReadString();
                    break;
                }
                case 50:
                {
                    MspId = input.ReadString();
                    break;
                }
            }
        }
    }
}
