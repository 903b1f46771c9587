/*
 * Publishing AnalysisProfileLoadedEvent makes its handler write an IpcMessage with Kind
 * "analysis_profile_msg" to the pipe server, with no other fields set and the caller's
 * cancellation token passed along.
 */
using MediatR;
using System;
using System.Threading;
using System.Threading.Tasks;
using PRIDARA.WinUI.IPC.Protomux.XMessage;
using PRIDARA.WinUI.Pages.AnalysisProfile;
using PRIDARA.WinUI.Services;

namespace PRIDARA.WinUI.Pages.AnalysisProfile;

internal record AnalysisProfileLoadedEvent() : INotification;

internal class AnalysisProfileLoadedEventHandler(DorriRoUiPipeServer ipc) : INotificationHandler<AnalysisProfileLoadedEvent>
{
    public async Task Handle(AnalysisProfileLoadedEvent notification, CancellationToken cancellationToken)
    {
        IpcMessage msg = new IpcMessage();
        msg.Kind = "analysis_profile_msg";
        await ipc.Write(msg, cancellationToken);
    }
}
