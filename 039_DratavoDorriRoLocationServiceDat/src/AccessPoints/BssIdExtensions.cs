/*
 * Maps BSSIDs between the contract model BssIdInfo, which holds the address as a string, and the
 * database model, which holds it as bytes. When ToDataModel is given an existing row, it changes
 * that instance in place and returns it. Otherwise it builds a new row.
 */
using System.Diagnostics.CodeAnalysis;
using Dratavo.DorriRo.LocationService.Framework.Contracts.AccessPoints;
using Dratavo.DorriRo.LocationService.Framework.Core;

namespace Dratavo.DorriRo.LocationService.Database.Access.AccessPoints;

internal static class BssIdExtensions
{
    public static BssIdDataModel ToDataModel(this BssIdInfo model, BssIdDataModel original = null)
    {
        // Id, AccessPointId, data source, CreatedDate and ValidFrom are copied only for a new row.
        // An update passed through original keeps its stored values for these.
        var dataModel = original ?? new BssIdDataModel
        {
            Id = model.Id,
            AccessPointId = model.AccessPointId,
            SsId = model.SsId,
            SmartObjectDataSource = model.DataSource,
            CreatedDate = model.CreatedDate,
            ValidFrom = model.ValidFrom,
        };

        dataModel.ModifiedBy = model.ModifiedBy ?? dataModel.ModifiedBy;
        // On an update, a null SsId in the input leaves the stored name unchanged.
        dataModel.SsId = model.SsId ?? dataModel.SsId;
        if (original is null)
        {
            // CreatedBy is set only when creating. If the input has no CreatedBy, it falls back to
            // the ModifiedBy just assigned.
            dataModel.CreatedBy = model.CreatedBy ?? dataModel.ModifiedBy;
        }

        // If the string does not convert, the existing bytes stay. For a new row these are the
        // constructor's six zero bytes.
        dataModel.BssId = MacAddressValidator.ConvertToBytes(model.BssId) ?? dataModel.BssId;
        return dataModel;
    }

    [return: NotNullIfNotNull(nameof(dataModel))]
    public static BssIdInfo ToBssIdInfoModel(this BssIdDataModel dataModel)
    {
        // A null input gives null, as the NotNullIfNotNull attribute promises. The stored bytes
        // are turned back into display text.
        return dataModel is null
            ? null
            : new BssIdInfo
            {
                Id = dataModel.Id,
                SsId = dataModel.SsId,
                AccessPointId = dataModel.AccessPointId,
                BssId = MacAddressValidator.ConvertToDisplayString(dataModel.BssId),
                DataSource = dataModel.SmartObjectDataSource,
                CreatedBy = dataModel.CreatedBy,
                ModifiedBy = dataModel.ModifiedBy,
                CreatedDate = dataModel.CreatedDate,
                ValidFrom = dataModel.ValidFrom
            };
    }
}
