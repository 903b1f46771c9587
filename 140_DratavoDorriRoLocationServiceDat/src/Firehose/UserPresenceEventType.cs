/*
 * Presence event kinds; entry (value 0) is the default and never written.
 */
namespace Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose;
public enum UserPresenceEventType {
  UserEntryEvent = 0,
  UserExitEvent = 1,
  UserExtendEvent = 2
}
