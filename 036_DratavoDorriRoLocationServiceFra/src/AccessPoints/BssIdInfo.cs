using System.Diagnostics.CodeAnalysis;
using System.Net.NetworkInformation;

using FluentValidation;
using FluentValidation.Validators;

using Dratavo.DorriRo.LocationService.Framework.Contracts.Data;
using Dratavo.DorriRo.LocationService.Framework.Contracts.SmartObjects;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.AccessPoints;

/// <summary>
/// Represents a BSSID entry, containing information about a specific wireless network and its associated metadata.
/// </summary>
public record BssIdInfo : BaseModel
{
    /// <summary>
    /// Gets the BSSID of the network.
    /// </summary>
    public required string BssId
    {
        // Stays empty unless assigned; being required means object initializers must set it, but
        // the empty default still lets an empty value reach the validator, which rejects it.
        get;
        set => field = value;
    } = string.Empty;

    /// <summary>
    /// Gets the SSID of the network.
    /// </summary>
    public required string SsId
    {
        get;
        set => field = value;
    } = string.Empty;

    /// <summary>
    /// Gets the unique identifier of the access point associated with this BSSID.
    /// </summary>
    public Guid? AccessPointId
    {
        get;
        set => field = value;
    }

    /// <summary>
    /// Gets the data source identifier for the entity.
    /// </summary>
    public virtual SmartObjectDataSource DataSource
    {
        get;
        set => field = value;
    }

    /// <summary>
    /// Gets a value indicating whether this entry is read-only, based on its data source.
    /// </summary>
    public bool IsReadOnly => DataSource.IsReadOnly();

    /// <summary>
    /// Single factory used by all the public creators, so each source-specific creator differs only
    /// in the DataSource it passes.
    /// </summary>
    private static BssIdInfo CreateBssId(
        string bssId,
        string ssId,
        SmartObjectDataSource dataSource,
        Guid? accessPointId = null) => new()
        {
            BssId = bssId,
            SsId = ssId,
            AccessPointId = accessPointId,
            DataSource = dataSource
        };

    /// <summary>
    /// Creates a new BSSID instance for a data warehouse with the specified BSSID and SSID.
    /// </summary>
    /// <param name="bssId">The BSSID of the wireless network.</param>
    /// <param name="ssId">The SSID of the wireless network.</param>
    /// <returns>A new BSSID instance for the specified data warehouse.</returns>
    public static BssIdInfo CreateDataWarehouseBssId(
        string bssId,
        string ssId) => CreateBssId(bssId, ssId, SmartObjectDataSource.DataWarehouse);

    /// <summary>
    /// Creates a new BSSID instance for a data provider with the specified BSSID, SSID, and access point ID.
    /// </summary>
    /// <param name="bssId">The BSSID of the wireless network.</param>
    /// <param name="ssId">The SSID of the wireless network.</param>
    /// <param name="accessPointId">The unique identifier of the access point associated with this BSSID.</param>
    /// <returns>A new BSSID instance for the specified data provider.</returns>
    public static BssIdInfo CreateDataProviderBssId(
        string bssId,
        string ssId,
        Guid? accessPointId = null) => CreateBssId(bssId, ssId, SmartObjectDataSource.DataProvider, accessPointId);

    /// <summary>
    /// Creates a new BSSID instance for a user-created source with the specified BSSID, SSID, and access point ID.
    /// </summary>
    /// <param name="bssId">The BSSID of the wireless network.</param>
    /// <param name="ssId">The SSID of the wireless network.</param>
    /// <param name="accessPointId">The unique identifier of the access point associated with this BSSID.</param>
    /// <returns>A new BSSID instance for the specified user-created source.</returns>
    public static BssIdInfo CreateUserCreatedBssId(
        string bssId,
        string ssId,
        Guid? accessPointId = null) => CreateBssId(bssId, ssId, SmartObjectDataSource.UserCreated, accessPointId);

    /// <summary>
    /// Creates a new BSSID instance for a bulk upload source with the specified BSSID, SSID, and access point ID.
    /// </summary>
    /// <param name="bssId">The BSSID of the wireless network.</param>
    /// <param name="ssId">The SSID of the wireless network.</param>
    /// <param name="accessPointId">The unique identifier of the access point associated with this BSSID.</param>
    /// <returns>A new BSSID instance for the specified bulk upload source.</returns>
    public static BssIdInfo CreateBulkUploadBssId(
        string bssId,
        string ssId,
        Guid? accessPointId = null) => CreateBssId(bssId, ssId, SmartObjectDataSource.BulkUpload, accessPointId);
}

/// <summary>
/// Represents a validation model for BSSID information, containing details about a specific wireless network.
/// </summary>
/// <remarks>This class extends BssIdInfo to include additional properties related to
/// validation and imports of wireless network data.</remarks>
public record BssIdInfoValidationModel : BssIdInfo
{
    /// <summary>
    /// Gets or sets a value indicating whether the BSSID was imported from an external source.
    /// </summary>
    public bool IsImported
    {
        get;
        set => field = value;
    }

    /// <summary>
    /// This attribute lets callers use the constructor without an object initializer, because the
    /// constructor body assigns BssId and SsId itself.
    /// </summary>
    [SetsRequiredMembers]
    /// <summary>
    /// Initializes a new instance of the <see cref="BssIdInfoValidationModel"/> class using the specified BSSID
    /// information and optional import flag.
    /// </summary>
    /// <param name="bssIdInfo">The source <see cref="BssIdInfo"/> object used to populate the validation model. Cannot be <see langword="null"/>.</param>
    /// <param name="isImported">A value indicating whether the BSSID information was imported. Used to distinguish newly imported data from previously
    /// existing or system-generated entries.</param>
    public BssIdInfoValidationModel(BssIdInfo bssIdInfo, bool isImported = false)
    {
        // A null source fails here with the argument's name before any field is copied.
        ArgumentNullException.ThrowIfNull(bssIdInfo);

        BssId = bssIdInfo.BssId;
        SsId = bssIdInfo.SsId;
        AccessPointId = bssIdInfo.AccessPointId;
        // DataSource is copied so that IsReadOnly matches the source entry.
        DataSource = bssIdInfo.DataSource;
        Id = bssIdInfo.Id;
        CreatedBy = bssIdInfo.CreatedBy;
        CreatedDate = bssIdInfo.CreatedDate;
        ModifiedBy = bssIdInfo.ModifiedBy;
        IsImported = isImported;
    }
}

/// <summary>
/// Provides validation rules for <see cref="BssIdInfoValidationModel"/> instances, ensuring BSSID uniqueness and
/// compliance with database constraints.
/// </summary>
/// <remarks>The validator checks that the BSSID is not redundant while excluding the entity being validated from
/// its internal logic. This validator is intended for use with Entity Framework Core or similar database contexts to
/// enforce UNIQUE constraints on the BSSID field.</remarks>
/// <param name="bssIdUniqueValidator">The validator used to ensure BSSID uniqueness, except for the entity being validated. Cannot be <see
/// langword="null"/>.</param>
internal sealed class BssIdInfoValidator : DatabaseModelValidator<BssIdInfoValidationModel>
{
    /// <summary>
    /// The same 250-character limit as the access point name, applied here to the SSID.
    /// </summary>
    public const int MaxFieldLength = 250;

    /// <summary>
    /// Initializes a new instance of the <see cref="BssIdInfoValidator"/> class and defines validation rules for the
    /// BssIdInfo model.
    /// </summary>
    /// <remarks>This validator ensures that the BssIdInfo model adheres to the expected format and
    /// constraints. Use this validator to check that the BSSID is not empty and conforms to a valid MAC address format,
    /// and that the SSID is not empty and meets length requirements, preventing common data entry errors and ensuring data
    /// integrity before processing.</remarks>
    /// <param name="bssIdUniqueValidator">The async validator used to ensure the uniqueness of the BssIdInfo. Cannot be null.</param>
    public BssIdInfoValidator(IAsyncPropertyValidator<BssIdInfoValidationModel, string> bssIdUniqueValidator)
    {
        // Checks on one property run in order; a null or empty BSSID gets both the empty message
        // and the MAC address message.
        _ = RuleFor(bssIdInfo => bssIdInfo.BssId)
            .NotEmpty()
            .WithMessage("{PropertyName} cannot be empty.")
            .Must(IsValidMacAddress)
            .WithMessage("BSSID must be a valid MAC address.");

        _ = RuleFor(bssIdInfo => bssIdInfo.SsId)
            .NotEmpty()
            .WithMessage("{PropertyName} cannot be empty.")
            .MaximumLength(MaxFieldLength);

        // The uniqueness check runs in its own rule, so it still runs when the format check fails.
        _ = RuleFor(bssIdInfo => bssIdInfo.BssId)
            .SetAsyncValidator(bssIdUniqueValidator);
    }

    /// <summary>
    /// Determines whether the specified string is a valid MAC address.
    /// </summary>
    /// <param name="bssid">The string to validate as a MAC address. May include hyphens or colons as separators.</param>
    /// <returns>true if the specified string is a valid MAC address; otherwise, false.</returns>
    private static bool IsValidMacAddress(
        string bssid)
    {
        // This guard stops a null from reaching Replace, where it would throw.
        if (string.IsNullOrWhiteSpace(bssid))
        {
            return false;
        }

        try
        {
            // Colons become hyphens so that colon-separated input such as "01:00:12:ac:b7:19" is
            // read by the parser in the same way as the hyphenated form. Unseparated 12-digit hex
            // is read as well.
            _ = PhysicalAddress.Parse(bssid.Replace(":", "-"));

            return true;
        }
        catch
        {
            return false;
        }
    }
}
