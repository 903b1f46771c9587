/*
 * Implements the shared action interface by routing true to Start and false to Stop, keeping no
 * state between calls.
 */
using Application.Features.FMD.AbstractionLayer.Abstractions;

namespace Infrastructure.Windows.Actions;

internal class VibrateAction : IAction
{
    #region Constructors
    public VibrateAction()
    {
    }
    #endregion
    public void Execute(bool Enable)
    {
        if(Enable)
            Start();
        else
            Stop();
    }

    private void Start()
    {
    }

    private void Stop()
    {
    }
}
