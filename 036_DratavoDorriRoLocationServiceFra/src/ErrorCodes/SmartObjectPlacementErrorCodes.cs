namespace Dratavo.DorriRo.LocationService.Framework.Contracts.ErrorCodes;

/// <summary>
/// Contains error codes for smart object placement error codes.
/// </summary>
public static class SmartObjectPlacementErrorCodes
{
    /// <summary>
    /// Error code for smart object placement wrong operation error.
    /// </summary>
    public const string WrongOperation = "ls_SmartObjectPlacement_OperationNotSpecified";
}
