/*
 * Extends IndoorPosition with the distance from a search point, as returned by the nearby-device
 * search. All other values are forwarded positionally to the base record.
 * ReadNearbyIndoorPositions fills Distance from a double column narrowed to float.
 */
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Positions;

namespace Dratavo.DorriRo.LocationService.Database.Access.RawData;

/// <summary>
/// Distance takes part in the record's value equality, so two otherwise identical positions at
/// different distances compare unequal.
/// </summary>
public record NearbyIndoorPosition(DateTime Timestamp,
                                   double Latitude,
                                   double Longitude,
                                   int DeviceId,
                                   int McInstanceId,
                                   string McDeviceId,
                                   Guid LocationId,
                                   DataProviderType DataProviderType,
                                   float Distance) : IndoorPosition(Timestamp,
                                                                    Latitude,
                                                                    Longitude,
                                                                    DeviceId,
                                                                    McInstanceId,
                                                                    McDeviceId,
                                                                    LocationId,
                                                                    DataProviderType);
