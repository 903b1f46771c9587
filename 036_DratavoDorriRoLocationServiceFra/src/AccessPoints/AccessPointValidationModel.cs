using System.Diagnostics.CodeAnalysis;

using FluentValidation;
using FluentValidation.Validators;

using Dratavo.DorriRo.LocationService.Framework.Contracts.Data;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.AccessPoints;

/// <summary>
/// Represents an access point model used for validation, containing configuration and metadata details.
/// </summary>
public record AccessPointValidationModel : AccessPoint
{
    /// <summary>
    /// Gets or sets the unique identifier of the location image.
    /// </summary>
    public Guid? LocationImageId
    {
        get;
        set => field = value;
    }

    /// <summary>
    /// Gets or sets the collection of validation models representing BSSID information.
    /// </summary>
    /// <remarks>Use this property to access or set a list of <see cref="BssIdInfoValidationModel"/> objects,
    /// which provide validation details for BSSID (Basic Service Set Identifier) values. This is typically used when
    /// working with wireless network configuration or diagnostics.</remarks>
    public List<BssIdInfoValidationModel> BssIdValidationModels
    {
        get;
        set => field = value;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="AccessPointValidationModel"/> class using the specified access point
    /// and location image identifier.
    /// </summary>
    /// <param name="ap">The access point from which to copy configuration and metadata values. Cannot be <see langword="null"/>.</param>
    /// <param name="locationImageId">The unique identifier of the associated location image, or <see langword="null"/> if no image is assigned.</param>
    public AccessPointValidationModel(AccessPoint ap, Guid? locationImageId)
    {
        // Checked before any copying so that a null source fails with the argument's name instead
        // of a NullReferenceException.
        ArgumentNullException.ThrowIfNull(ap);

        Id = ap.Id;
        Name = ap.Name;
        Manufacturer = ap.Manufacturer;
        Model = ap.Model;
        // The list reference is shared, not copied, so changes to the source's BssIds show up
        // here.
        BssIds = ap.BssIds;
        BaseMacAddress = ap.BaseMacAddress;
        NameModifiedByUser = ap.NameModifiedByUser;
        AccessPointPlacementModel = ap.AccessPointPlacementModel;
        CreatedBy = ap.CreatedBy;
        CreatedDate = ap.CreatedDate;
        ModifiedBy = ap.ModifiedBy;
        LocationImageId = locationImageId;
        // A non-null BaseMacAddress marks every BSSID as imported; this flag is set once from the
        // source and is not recomputed if BssIds changes later.
        BssIdValidationModels = ConvertToValidationModels(ap.BssIds, isImported: ap.BaseMacAddress is not null);
    }

    /// <summary>
    /// Converts a collection of access point BSSID models to a list of validation models.
    /// </summary>
    /// <remarks>Use this method to prepare BSSID data for validation scenarios where a specific
    /// validation-oriented model is required. The method preserves the order of items in the input collection.</remarks>
    /// <param name="bssIds">The collection of BSSID models to convert. Cannot be <c>null</c>.</param>
    /// <param name="isImported">Indicates whether the BSSID models represent imported data.</param>
    /// <returns>A list of <see cref="BssIdInfoValidationModel"/> instances representing the converted BSSID models. The list
    /// will be empty if <paramref name="bssIds"/> is empty.</returns>
    public static List<BssIdInfoValidationModel> ConvertToValidationModels(List<BssIdInfo> bssIds, bool isImported)
    {
        // Null is rejected; an empty list gives an empty result rather than an error.
        ArgumentNullException.ThrowIfNull(bssIds);

        // Item order is kept, so each validation model matches the BssIds entry at the same
        // position.
        return bssIds.Count is 0 ? [] : [.. bssIds.Select(bssId => new BssIdInfoValidationModel(bssId, isImported))];
    }
}

/// <summary>
/// Validates <see cref="AccessPointValidationModel"/> instances according to business rules and data constraints.
/// </summary>
/// <remarks>The validator checks that the name is non-empty, within the allowed length and unique, and that BSSID
/// information is present and non-redundant. The name is limited to a maximum of 250 characters.</remarks>
/// <param name="uniqueNameValidator">The validator to ensure the name is unique. Cannot be <see langword="null"/>.</param>
/// <param name="bssIdInfoValidator">The validator to ensure each BssId passed in is valid and safe.</param>
internal sealed class AccessPointValidator : DatabaseModelValidator<AccessPointValidationModel>
{
    public const int MaxFieldLength = 250;

    public AccessPointValidator(IAsyncPropertyValidator<AccessPointValidationModel, string> uniqueNameValidator,
        IValidator<BssIdInfoValidationModel> bssIdInfoValidator)
    {
        // The length check is skipped entirely for a null or empty name because NotEmpty reports
        // that case first.
        _ = RuleFor(ap => ap.Name)
            .NotEmpty()
            .WithMessage("{PropertyName} cannot be empty.")
            .MaximumLength(MaxFieldLength);

        // The uniqueness check is a separate asynchronous rule, so a name that is too long is
        // still checked for duplicates and both errors may be reported.
        _ = RuleFor(ap => ap.Name)
            .SetAsyncValidator(uniqueNameValidator)
            .WithMessage("Access Point name is duplicated.");

        // The duplicate check compares exact strings, so the same address written with a different
        // letter case or separator counts as a different BSSID.
        _ = RuleFor(ap => ap.BssIds)
            .NotEmpty()
            .WithMessage("At least one BSSID is required.")
            .Must(bssIds => bssIds.Select(b => b.BssId).Distinct().Count() == bssIds.Count)
            .WithMessage("Duplicate BSSID values are not allowed.");

        // Each entry is checked through its validation model rather than through BssIds, so both
        // lists have to be kept in step.
        _ = RuleForEach(ap => ap.BssIdValidationModels).SetValidator(bssIdInfoValidator);
    }
}
