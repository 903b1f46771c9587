/*
 * Connection kinds carried in presence messages; wireless (value 0) is the default.
 */
namespace Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose;
public enum Connection {
  ConnWireless = 0,
  ConnWired = 1
}
