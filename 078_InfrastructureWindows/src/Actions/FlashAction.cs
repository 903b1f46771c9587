/*
 * Builds a SendFlashActionCommand from each on/off request and passes it to the injected MediatR
 * sender, which dispatches it to its registered handler.
 */
using Application.Core.XWinTrayBus;
using Application.Features.FMD.AbstractionLayer.Abstractions;
using MediatR;

namespace Infrastructure.Windows.Actions;

/// <summary>
/// Flashlight Action via XWinTray
/// </summary>
internal class FlashAction : IAction
{
    private readonly ISender _sender;

    #region Constructors

    public FlashAction(ISender sender)
    {
        _sender = sender;
    }
    #endregion

    /// <summary>
    /// Being async void, this returns at the first await, so callers cannot wait for the send to
    /// complete.
    /// </summary>
    public async void Execute(bool Enable)
    {
        await _sender.Send(new SendFlashActionCommand(Enable));
    }
}
