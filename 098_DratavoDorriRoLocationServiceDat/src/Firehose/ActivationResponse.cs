namespace Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Location.Firehose;

//-----------------------------------------------------------------------------
// <summary>
//     Response from Activation in Cisco Firehose.
// </summary>
//-----------------------------------------------------------------------------
public record ActivationResponse<TData>(bool Status, string? Message, int? StatusCode, TData? Data);
