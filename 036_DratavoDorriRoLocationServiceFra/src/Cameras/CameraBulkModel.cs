using System.Diagnostics.CodeAnalysis;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Data;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.Cameras;
/// <summary>
/// Represents a camera bulk model.
/// </summary>
public record CameraBulkModel : BulkSmartObjectBaseModel
{
    /// <summary>
    /// Gets the row number in an import set.
    /// </summary>
    public required int RowNumber { get; set; }

    /// <summary>
    /// Gets or sets the camera.
    /// </summary> 
    public required Camera Camera { get; set; }

    /// <summary>
    /// Creates new <see cref="CameraBulkModel" />
    /// </summary>
    [SetsRequiredMembers]
    protected CameraBulkModel(CameraBulkModel original) : base(original)
    {
        // Record 'with' expressions use this copy constructor. The Camera reference is copied, not
        // cloned, so the original and the copy share one Camera instance. Changes made through
        // either copy show in both.
        RowNumber = original.RowNumber;
        Camera = original.Camera;
    }

    /// <summary>
    /// Creates new <see cref="CameraBulkModel" />
    /// </summary>
    public CameraBulkModel()
    {
    }
}
