using System;
using System.Collections.Concurrent;
using System.Threading;
using log4net;
using Dratavo.DorriRo.Service.Account.RestApi.Providers;

namespace Dratavo.DorriRo.Service.Account.RestApi.Handlers
{
    /// <summary>
    /// Re-checks a licence with the licence server a day after the last check; a new schedule
    /// replaces the pending one of the same connection.
    /// </summary>
    public class LicenseAutoUpdateHandler : ILicenseAutoUpdateHandler, IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(LicenseAutoUpdateHandler));
        private static readonly TimeSpan UpdateInterval = TimeSpan.FromHours(24);
        private readonly ConcurrentDictionary<int, Timer> _timers = new ConcurrentDictionary<int, Timer>();
        private readonly Func<ILicenseProvider> _licenseProvider;

        public LicenseAutoUpdateHandler(Func<ILicenseProvider> licenseProvider)
        {
            _licenseProvider = licenseProvider ?? throw new ArgumentNullException(nameof(licenseProvider));
        }

        public void ScheduleNextLicenseUpdate(int? mcConnectionId, bool forceRefresh)
        {
            var key = mcConnectionId ?? 0;
            var timer = new Timer(_ => Update(mcConnectionId), null, UpdateInterval, Timeout.InfiniteTimeSpan);
            _timers.AddOrUpdate(key, timer, (_, old) =>
            {
                old.Dispose();
                return timer;
            });
        }

        private void Update(int? mcConnectionId)
        {
            try
            {
                _licenseProvider().GetLicenseDetails(mcConnectionId, true);
                ScheduleNextLicenseUpdate(mcConnectionId, true);
            }
            catch (Exception ex)
            {
                Log.Error("The scheduled licence update failed", ex);
            }
        }

        public void Dispose()
        {
            foreach (var timer in _timers.Values)
            {
                timer.Dispose();
            }
        }
    }
}
