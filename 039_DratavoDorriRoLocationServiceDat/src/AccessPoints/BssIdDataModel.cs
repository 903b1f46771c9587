/*
 * Holds one BSSID row: the raw address bytes, the network name, an optional link to an access
 * point and the source of the record. It is a record derived from BaseDataModel. It writes out its
 * own equality, hashing, printing and copy constructor, and each of these calls the base record
 * first so that base members take part. IsReadOnly has no backing field and is worked out from the
 * data source each time it is read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics;
using System.Text;
using Dratavo.DorriRo.LocationService.Database.Access.Core;
using Dratavo.DorriRo.LocationService.Framework.Contracts.SmartObjects;

namespace Dratavo.DorriRo.LocationService.Database.Access.AccessPoints;

[Table("BssIds")]
public record BssIdDataModel : BaseDataModel
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private byte[] bssId;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string ssId;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Guid? accessPointId;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private SmartObjectDataSource smartObjectDataSource;

    /// <inheritdoc />
    protected override Type EqualityContract => typeof(BssIdDataModel);

    public byte[] BssId
    {
        get => bssId;
        set => bssId = value;
    }

    public string SsId
    {
        get => ssId;
        set => ssId = value;
    }

    /// <summary>
    /// Access point identifier.
    /// </summary>
    public Guid? AccessPointId
    {
        get => accessPointId;
        set => accessPointId = value;
    }

    /// <summary>
    /// Smart object data source.
    /// </summary>
    public SmartObjectDataSource SmartObjectDataSource
    {
        get => smartObjectDataSource;
        set => smartObjectDataSource = value;
    }

    /// <summary>
    /// Determines whether current model represents a read-only Smart Object.
    /// </summary>
    public bool IsReadOnly => SmartObjectUtils.IsReadOnly(SmartObjectDataSource);

    /// <inheritdoc />
    public override string ToString()
    {
        // Produces "BssIdDataModel { members }" in the usual record format. PrintMembers adds the
        // member list, and its true result adds a space before the closing brace.
        var builder = new StringBuilder();
        builder.Append(nameof(BssIdDataModel));
        builder.Append(" { ");
        if (PrintMembers(builder))
            builder.Append(' ');

        builder.Append('}');
        return builder.ToString();
    }

    /// <inheritdoc />
    protected override bool PrintMembers(StringBuilder builder)
    {
        // The base returns true only if it wrote members. The comma separator is needed only in
        // that case, so the output never starts with a stray ", ".
        if (base.PrintMembers(builder))
        {
            builder.Append(", ");
        }

        builder.Append(nameof(BssId) + " = ");
        builder.Append(BssId);
        builder.Append(", " + nameof(SsId) + " = ");
        builder.Append(SsId);
        builder.Append(", " + nameof(AccessPointId) + " = ");
        builder.Append(AccessPointId);
        builder.Append(", " + nameof(SmartObjectDataSource) + " = ");
        builder.Append(SmartObjectDataSource);
        builder.Append(", " + nameof(IsReadOnly) + " = ");
        builder.Append(IsReadOnly);
        // Returns true in every case because this method always writes the five members above.
        return true;
    }

    public override int GetHashCode()
    {
        // Starts from the base hash and folds in the four stored fields one at a time by
        // multiplying by -1521134295 and adding. IsReadOnly is left out because it is derived from
        // smartObjectDataSource.
        return (((base.GetHashCode() * -1521134295
                  + EqualityComparer<byte[]>.Default.GetHashCode(bssId)) * -1521134295
                 + EqualityComparer<string>.Default.GetHashCode(ssId)) * -1521134295
                + EqualityComparer<Guid?>.Default.GetHashCode(accessPointId)) * -1521134295
               + EqualityComparer<SmartObjectDataSource>.Default.GetHashCode(smartObjectDataSource);
    }

    public virtual bool Equals(BssIdDataModel other)
    {
        // Checks the base members first and then the same four fields used in GetHashCode.
        // Same-reference instances short-circuit to true.
        return ReferenceEquals(this, other) ||
               base.Equals(other) &&
               BssId == other.BssId &&
               SsId == other.SsId &&
               AccessPointId == other.AccessPointId &&
               SmartObjectDataSource == other.SmartObjectDataSource;
    }

    public BssIdDataModel() : base()
    {
        // A new model starts with a six-byte zeroed array and an empty name, so neither property
        // is null before the caller fills them in.
        BssId = new byte[6];
        SsId = string.Empty;
    }

    /// <inheritdoc />
    protected BssIdDataModel(BssIdDataModel original) : base(original)
    {
        // Used by with-expressions. The array reference is assigned, so the copy and the original
        // share one BssId array, and a change to a byte in one shows in the other.
        bssId = original.bssId;
        ssId = original.ssId;
        accessPointId = original.accessPointId;
        smartObjectDataSource = original.smartObjectDataSource;
    }
}
