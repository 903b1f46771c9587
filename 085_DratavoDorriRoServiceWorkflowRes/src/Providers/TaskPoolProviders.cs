using System.Collections.Generic;
using System.Linq;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Models;

namespace Dratavo.DorriRo.Service.Workflow.RestApi.Providers
{
    /// <summary>
    /// The find-device reports the service sends on schedule, one per profile and risk type.
    /// </summary>
    public interface IFindDeviceTaskPoolProvider
    {
        IReadOnlyList<FindDeviceConfigModel> Tasks { get; }

        /// <summary>
        /// Replaces the scheduled reports with the given ones.
        /// </summary>
        void ResetFindDeviceTasks(IEnumerable<FindDeviceConfigModel> configs);
    }

    public class FindDeviceTaskPoolProvider : IFindDeviceTaskPoolProvider
    {
        public IReadOnlyList<FindDeviceConfigModel> Tasks { get; private set; } = new List<FindDeviceConfigModel>();

        public void ResetFindDeviceTasks(IEnumerable<FindDeviceConfigModel> configs) => Tasks = configs.ToList();
    }

    /// <summary>
    /// The watchlists whose e-mails the service sends on schedule.
    /// </summary>
    public class WatchlistTaskPoolProvider
    {
        public IReadOnlyList<WatchlistConfigModel> Tasks { get; private set; } = new List<WatchlistConfigModel>();

        /// <summary>
        /// Replaces the scheduled watchlists with the given ones.
        /// </summary>
        public void ResetWatchlistTasks(IEnumerable<WatchlistConfigModel> configs) => Tasks = configs.ToList();
    }
}
