namespace Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Location.Firehose;

//-----------------------------------------------------------------------------
// <summary>
//     Response from Getting Public Key from Cisco Firehose.
// </summary>
//-----------------------------------------------------------------------------
public record PublicKeyResponseData(string Version, string PublicKey);
