using System.Collections.Generic;
using Prism.Events;
using Dratavo.DorriRo.Utility.Admin.Framework.Config;

namespace Dratavo.DorriRo.Utility.Admin.Framework.ViewModels;

/// <summary>
/// Logs page: the location service's log level, shown by its display name and stored as the
/// Serilog level name in the mutable location service config.
/// </summary>
[ExportViewModel]
public class LogsViewModel : PageViewModel
{
    private readonly IMutableLocationServiceConfig _mutableLocationServiceConfig;

    public LogsViewModel(IEventAggregator eventAggregator, IMutableLocationServiceConfig mutableLocationServiceConfig)
        : base(eventAggregator)
    {
        _mutableLocationServiceConfig = mutableLocationServiceConfig;
    }

    public IEnumerable<string> LocationServiceLogLevels => LocationConfig.GetDisplayLogLevels();

    public string LocationServiceLogLevel
    {
        get => LocationConfig.GetDisplayLogLevel(_mutableLocationServiceConfig.LogLevel);
        set
        {
            _mutableLocationServiceConfig.SetLogLevel(LocationConfig.GetSerilogLogLevel(value));
            NotifyPropertyChanged(nameof(LocationServiceLogLevel));
        }
    }
}
