using System;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.DorriRo.Utility.Admin.Framework.Data;

namespace Dratavo.DorriRo.Utility.Admin.Framework.ViewModels;

/// <summary>
/// Progress dialog state: runs the progress actions one after another off the UI thread and hands
/// the result to ProgressWorkCompleteCallback.
/// </summary>
[ExportViewModel]
public class ProgressViewModel : BaseViewModel
{
    private string _title;
    private string _status;
    private int _progress;
    private ProgressAction[] _progressActions;

    public string Title
    {
        get => _title;
        set
        {
            _title = value;
            NotifyPropertyChanged(nameof(Title));
        }
    }

    public string Status
    {
        get => _status;
        private set
        {
            _status = value;
            NotifyPropertyChanged(nameof(Status));
        }
    }

    public int Progress
    {
        get => _progress;
        private set
        {
            _progress = value;
            NotifyPropertyChanged(nameof(Progress));
        }
    }

    /// <summary>
    /// Setting the actions starts the work. The callback is posted to the context of the thread
    /// that set them, so on the UI thread it runs once the dialog's message loop is up.
    /// </summary>
    public ProgressAction[] ProgressActions
    {
        get => _progressActions;
        set
        {
            _progressActions = value;
            var context = SynchronizationContext.Current;
            Task.Run(() =>
            {
                var result = RunActions(value);
                if (context != null)
                {
                    context.Post(_ => ProgressWorkCompleteCallback?.Invoke(result), null);
                }
                else
                {
                    ProgressWorkCompleteCallback?.Invoke(result);
                }
            });
        }
    }

    public Action<ProgressResult> ProgressWorkCompleteCallback { get; set; }

    /// <summary>
    /// The first failing action stops the run; Progress then stays at the step the last
    /// successful action reached and Error holds the failure.
    /// </summary>
    private ProgressResult RunActions(ProgressAction[] actions)
    {
        var result = new ProgressResult();
        foreach (var action in actions)
        {
            Status = action.Status;
            try
            {
                action.Action();
            }
            catch (Exception e)
            {
                result.Error = e;
                break;
            }

            Progress = action.NextProgressStep;
            result.Progress = action.NextProgressStep;
        }

        return result;
    }
}
