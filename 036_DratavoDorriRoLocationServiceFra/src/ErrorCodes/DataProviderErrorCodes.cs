namespace Dratavo.DorriRo.LocationService.Framework.Contracts.ErrorCodes;

/// <summary>
/// Error codes related to common data provider issues.
/// </summary>
public static class DataProviderErrorCodes
{
    /// <summary>
    /// The disconnected error code.
    /// </summary>
    public const string Disconnected = "ls_Grid_Data_Providers_Status_Disconnected";
    
    /// <summary>
    /// The attention needed error code.
    /// </summary>
    public const string AttentionRequired = "ls_Data_Providers_Secret_Attention_Required_Message";
}
