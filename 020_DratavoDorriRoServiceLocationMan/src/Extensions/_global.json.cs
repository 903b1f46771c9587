/*
 * Maps camera data in both directions, between bulk-import rows and camera rows and between the
 * display-side CameraDetails and the stored Camera. Each bulk conversion rejects a null input,
 * copies the row, floor, building and position fields, and hands the nested camera to ToCamera or
 * ToCameraDetails. CameraDetails holds connection settings as two typed properties, but Camera
 * holds them in one ConnectionInfo collection, so the camera mappers fold them together and split
 * them apart.
 */
namespace Dratavo.DorriRo.Service.LocationManager.Api.Extensions
{
    using System; 
    using Dratavo.DorriRo.LocationService.Framework.Contracts.Cameras;
    using Dratavo.DorriRo.LocationService.Framework.Contracts.Data;
    using Dratavo.DorriRo.Service.LocationManager.Api.Models;
    
    public static class CameraExtension
    {
       public static CameraBulkModel ToCameraBulkModel(this CameraBulkUpdateDetails bulkUpdateDetails)
        {
            if (bulkUpdateDetails == null) throw new ArgumentNullException(nameof(bulkUpdateDetails));
            // A missing row number becomes -1 here. The reverse mapping copies RowNumber back
            // without that substitution, so a null row number comes back from a round trip as -1.
            return new CameraBulkModel
            {
                RowNumber = bulkUpdateDetails.RowNumber ?? -1,
                FloorName = bulkUpdateDetails.FloorName,
                BuildingName = bulkUpdateDetails.BuildingName,
                Camera = bulkUpdateDetails.Camera.ToCamera(),
                Position = bulkUpdateDetails.Position
            };
        }
        public static CameraBulkUpdateDetails ToCameraBulkUpdateDetails(this CameraBulkModel cameraBulkModel)
        {
            if (cameraBulkModel == null) throw new ArgumentNullException(nameof(cameraBulkModel));
            return new CameraBulkUpdateDetails
            {
                RowNumber = cameraBulkModel.RowNumber,
                FloorName = cameraBulkModel.FloorName,
                BuildingName = cameraBulkModel.BuildingName,
                Camera = cameraBulkModel.Camera.ToCameraDetails(),
                Position = cameraBulkModel.Position
            };
        }
        public static Camera ToCamera(this CameraDetails displayCamera)
        {
            // XvaId on the details maps to XcsId on the camera, and ToCameraDetails maps it back
            // the other way.
            Camera modelCamera = new()
            {
                Id = displayCamera.Id,
                XcsId = displayCamera.XvaId,
                Fqdn = displayCamera.Fqdn,
                Name = displayCamera.Name,
                HostName = displayCamera.HostName,
                Manufacturer = displayCamera.Manufacturer,
                Model = displayCamera.Model,
                IpAddress = displayCamera.IpAddress,
                MacAddress = displayCamera.MacAddress,
                Serial = displayCamera.Serial,
                HasConsent = displayCamera.HasConsent,
                CreatedBy = displayCamera.CreatedBy,
                CreatedDate = displayCamera.CreatedDate,
                ModifiedBy = displayCamera.ModifiedBy,
                ValidFrom = displayCamera.ValidFrom
            };

            // Only connections that are present are added, ONVIF before RTSP, so the collection
            // ends up with zero, one or two entries.
            if (displayCamera.OnvifConnectionInfo != null)
            {
                modelCamera.ConnectionInfo.Add(displayCamera.OnvifConnectionInfo);
            }

            if (displayCamera.RtspConnectionInfo != null)
            {
                modelCamera.ConnectionInfo.Add(displayCamera.RtspConnectionInfo);
            }

            return modelCamera;
        }

        public static CameraDetails ToCameraDetails(this Camera camera)
        {
            var displayCamera = new CameraDetails
            {
                Id = camera.Id,
                XvaId = camera.XcsId,
                Fqdn = camera.Fqdn,
                Name = camera.Name,
                HostName = camera.HostName,
                Manufacturer = camera.Manufacturer,
                Model = camera.Model,
                IpAddress = camera.IpAddress,
                MacAddress = camera.MacAddress,
                Serial = camera.Serial,
                HasConsent = camera.HasConsent,
                CreatedBy = camera.CreatedBy,
                CreatedDate = camera.CreatedDate,
                ModifiedBy = camera.ModifiedBy,
                ValidFrom = camera.ValidFrom
            };
            // Each entry is routed by its ConnectionType tag and cast to the matching class, so a
            // tag that disagrees with the runtime class throws InvalidCastException. Other
            // connection types are skipped, and a later entry of the same type overwrites an
            // earlier one.
            foreach (var connection in camera.ConnectionInfo)
            {
                switch (connection.ConnectionType)
                {
                    case CameraConnectionType.Rtsp:
                        displayCamera.RtspConnectionInfo = (RtspConnection)connection;
                        break;
                    case CameraConnectionType.Onvif:
                        displayCamera.OnvifConnectionInfo = (OnvifConnection)connection;
                        break;
                }
            }

            return displayCamera;
        }
    }
}
