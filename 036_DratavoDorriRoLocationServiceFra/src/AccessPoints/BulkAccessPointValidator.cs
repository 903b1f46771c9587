/*
 * Applies FluentValidation rules to a bulk access point upload: the row list must be non-empty,
 * and an injected asynchronous validator then checks the rows.
 */
using System.Collections.Generic;

using FluentValidation;
using FluentValidation.Validators;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.AccessPoints;

/// <summary>
/// Validates the bulk upload request.
/// </summary>
internal sealed class BulkAccessPointValidator : AbstractValidator<BulkAccessPointValidationModel>
{
    public BulkAccessPointValidator(
        IAsyncPropertyValidator<BulkAccessPointValidationModel, IList<BulkAccessPointRowModel>> bulkApNameValidator)

    {
        RuleFor(accessPoints => accessPoints.Rows)
            .NotEmpty()
            .WithMessage("No rows found");

        // This rule is asynchronous, so the model must be validated through ValidateAsync.
        RuleFor(accessPoints => accessPoints.Rows)
            .SetAsyncValidator(bulkApNameValidator);
    }
}
