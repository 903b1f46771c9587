/*
 * Converts between the bulk-update details shape and the bulk-update model, which carries the
 * Operation plus a single polymorphic Placement. The details shape keeps camera and access point
 * placements in separate properties. Converting to the model keeps only one of them; converting
 * back chooses the property by the placement's runtime type.
 */
namespace Dratavo.DorriRo.Service.LocationManager.Api.Extensions;
using System;
using Dratavo.DorriRo.LocationService.Framework.Contracts.SmartObjectPlacement;
using Dratavo.DorriRo.Service.LocationManager.Api.Models;
    
public static class SmartObjectPlacementExtension
{
    public static SmartObjectPlacementBulkUpdateModel ToSmartObjectBulkUpdateModel(this SmartObjectBulkUpdateDetails bulkUpdate)
    {
        if (bulkUpdate.CameraPlacement == null && bulkUpdate.AccessPointPlacement == null)
        {
            throw new ArgumentNullException(nameof(bulkUpdate.CameraPlacement), nameof(bulkUpdate.AccessPointPlacement));
        }

        var model = new SmartObjectPlacementBulkUpdateModel
        {
            Operation = bulkUpdate.Operation,
            Placement = null
        };

        if (bulkUpdate.CameraPlacement != null)
        {
            model.Placement = bulkUpdate.CameraPlacement;
        }

        // Checked after the camera placement, so when both are set, the access point placement
        // overwrites it and the camera placement is dropped.
        if (bulkUpdate.AccessPointPlacement != null)
        {
            model.Placement = bulkUpdate.AccessPointPlacement;
        }

        return model;
        
    }
    
    public static SmartObjectBulkUpdateDetails ToSmartObjectBulkUpdateDetails(this SmartObjectPlacementBulkUpdateModel bulkUpdate)
    {
        var details = new SmartObjectBulkUpdateDetails
        {
            Operation = bulkUpdate.Operation
        };

        // The runtime type picks the target property. A null Placement or any other placement type
        // reaches default and throws; the ?. keeps building the message from failing on null.
        switch (bulkUpdate.Placement)
        {
            case CameraPlacementModel cameraPlacement:
                details.CameraPlacement = cameraPlacement;
                break;
            case AccessPointPlacementModel accessPointPlacement:
                details.AccessPointPlacement = accessPointPlacement;
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(bulkUpdate.Placement), $"Device type not supported: {bulkUpdate.Placement?.DeviceType}");
        }

        return details;
        
    }
}
