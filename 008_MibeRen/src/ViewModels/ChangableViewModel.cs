/*
 * Base for the view models that raise PropertyChanged. OnPropertyChanged posts each notification
 * to the DispatcherQueue given at construction, so handlers run on that queue's thread even when
 * the change comes from a background task, as it does in StatusViewModel.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.UI.Dispatching;

namespace MibeRen.ViewModels;

public class ChangableViewModel : INotifyPropertyChanged
{
    private DispatcherQueue _dispatcherQueue;

    public ChangableViewModel(DispatcherQueue queue)
    {
        _dispatcherQueue = queue;
    }
    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        _dispatcherQueue.TryEnqueue(() =>
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        });
    }
}
