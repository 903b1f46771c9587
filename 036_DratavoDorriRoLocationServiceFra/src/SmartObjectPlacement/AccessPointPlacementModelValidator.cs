/*
 * Rejects an access point placement whose AccessPointId is Guid.Empty; no other placement fields
 * are checked here.
 */
using FluentValidation;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.SmartObjectPlacement
{
    internal class AccessPointPlacementModelValidator : AbstractValidator<AccessPointPlacementModel>
    {
        public AccessPointPlacementModelValidator()
        {
            this.RuleFor(x => x.AccessPointId).NotEmpty();
        }
    }
}
