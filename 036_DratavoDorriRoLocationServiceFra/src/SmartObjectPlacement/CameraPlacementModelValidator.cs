/*
 * Rejects a camera placement whose CameraId is Guid.Empty; no other placement fields are checked
 * here.
 */
using FluentValidation;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.SmartObjectPlacement
{
    internal class CameraPlacementModelValidator : AbstractValidator<CameraPlacementModel>
    {
        public CameraPlacementModelValidator()
        {
            this.RuleFor(x => x.CameraId).NotEmpty();
        }
    }
}
