/*
 * Holds status for one Landanix entry, keyed by a byte id: its host name, its start, last check-in
 * and stop times, and its commissioned and running flags.
 */
using System;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api.Models
{
  public class LandanixStatusData
  {
    public byte LandanixId { get; set; }
    public string HostName { get; set; }
    public DateTime StartTime { get; set; }
    public DateTime LastCheckinTime { get; set; }
    public DateTime StopTime { get; set; }
    public bool IsCommissioned { get; set; }
    public bool IsRunning { get; set; }
  }
}
