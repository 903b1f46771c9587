/*
 * Validates smart object placements: a floor image id, a position in the Euclidean spatial
 * reference and a defined device type, followed by rules for the placement's runtime subtype.
 */
using FluentValidation;
using NetTopologySuite.Geometries;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Data;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.SmartObjectPlacement;

/// <summary>
/// Validator for <see cref="SmartObjectPlacementModel"/>.
/// </summary>
internal sealed class SmartObjectPlacementValidator : DatabaseModelValidator<SmartObjectPlacementModel>
{
    public SmartObjectPlacementValidator()
    {
        RuleFor(placement => placement.FloorImageId).NotNull().NotEmpty();
        // A null position or any SRID other than EuclideanSrId fails, with error code WrongSRID.
        RuleFor(placement => placement.Position).NotNull().Must(item => item?.SRID == SmartObjectPlacementModel.EuclideanSrId)
        .WithMessage($"Camera Placement Position must have SrId as {SmartObjectPlacementModel.EuclideanSrId}")
        .WithErrorCode("WrongSRID");
        // Rejects numeric values cast to the enum that match no named member.
        RuleFor(placement => placement.DeviceType).Must(Enum.IsDefined).WithMessage("Smart Object type should be of Valid Type");
        // Camera and access point placements each get their own validator, chosen by runtime type.
        RuleFor(placement => placement)
            .SetInheritanceValidator(v =>
            {
                v.Add(new CameraPlacementModelValidator());
                v.Add(new AccessPointPlacementModelValidator());
            });
    }
}
