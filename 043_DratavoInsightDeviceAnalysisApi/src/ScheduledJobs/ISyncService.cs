using System.Threading.Tasks;

namespace Dratavo.Insight.DeviceAnalysis.Api.ScheduledJobs;

public interface ISyncService
{
    Task RunDataSync(bool onStartup = false);
}
