using Dratavo.DorriRo.Utility.Admin.Framework.Data;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Tests;

/// <summary>
/// Whether a page's test button has a run in progress.
/// </summary>
public class TestStartStopStatus : NotifyPropertyChangedBase
{
    private bool _running;

    public bool Running
    {
        get => _running;
        set
        {
            if (_running != value)
            {
                _running = value;
                NotifyPropertyChanged();
            }
        }
    }
}
