namespace Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Location.Firehose;

//-----------------------------------------------------------------------------
// <summary>
//     API Key that may be generated in response to activation
// </summary>
//-----------------------------------------------------------------------------
public record ActivationResponseData(string ApiKey);
