/*
 * Contract for an asynchronous data sync run, flagged when it runs at startup.
 */
using System.Threading.Tasks;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api.ScheduledJobs;

public interface ISyncService
{
    Task RunDataSync(bool onStartup = false);
}
