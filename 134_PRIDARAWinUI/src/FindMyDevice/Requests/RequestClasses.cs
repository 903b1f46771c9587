using System.Threading.Tasks;
using System.Threading;
using System.Text.Json;
using MediatR;
using PRIDARA.WinUI.Services;
using System.Collections.Generic;
using PRIDARA.WinUI.FindMyDevice.Components.GroupView;

namespace PRIDARA.WinUI.FindMyDevice.Requests;

#region GetDeviceGroupRequest
/// <summary>
/// Request class to drive a response from the DorriRoUiService requesting the list of Device Groups
/// and display them in the App window.
/// </summary>
/// <param name="GroupId">The GroupId to search for that we will use as an ancestor to the results</param> 
public record GetDeviceGroupRequest(string? GroupId = null) : IRequest;

/// <summary>
/// Class that handles this request actually calls the method in the App, and returns an awaitable task.
/// </summary>
internal class GetDeviceGroupRequestHandler : IRequestHandler<GetDeviceGroupRequest>
{

    /// <summary>
    /// Instance for all the stuff necessary to function properly
    /// </summary>
    private readonly DorriRoUiPipeServer _ipc;

    /// <summary>
    /// Constructs the instance using DI
    /// </summary>
    public GetDeviceGroupRequestHandler(DorriRoUiPipeServer ipc)
    {
        _ipc = ipc;
    }

    /// <summary>
    /// The method called by MediatR to actually perform the work
    /// </summary>
    /// <param name="request">Handled by this method specifically as there will be multiple handlers</param>
    /// <param name="cancellationToken">A class passed to allow the function to be cancelled early</param>
    public async Task Handle(GetDeviceGroupRequest request, CancellationToken cancellationToken)
    {
        var message = new IpcMessage
        {
            Kind = "fd_device_group",
            Args = new[]{request.GroupId ?? ""}
        };
        // .NET thinks the await before submitting to the Queue is superfluous...it is not
        await _ipc.Write(message, cancellationToken);
    }
}
#endregion GetDeviceGroupRequest

#region GetGroupAscendantRequest
/// <summary>
/// Request class to drive a response from the PRIDARA.WinUI.Service requesting the current ancestors
/// and subtract them from the current tree
/// </summary>
/// <param name="GroupId">The GroupId to search for that we will use as an ancestor to the results</param> 
public record GetGroupAscendantRequest(string GroupId) : IRequest;

/// <summary>
/// Class that handles this request actually calls the method in the App, and returns an awaitable task.
/// </summary>
internal class GetGroupAscendantRequestHandler : IRequestHandler<GetGroupAscendantRequest>
{

    /// <summary>
    /// Instance for all the stuff necessary to function properly
    /// </summary>
    private readonly DorriRoUiPipeServer _ipc;

    /// <summary>
    /// Constructs the instance using DI
    /// </summary>
    public GetGroupAscendantRequestHandler(DorriRoUiPipeServer ipc)
    {
        _ipc = ipc;
    }

    /// <summary>
    /// The method called by MediatR to actually perform the work
    /// </summary>
    /// <param name="request">Handled by this method specifically as there will be multiple handlers</param>
    /// <param name="cancellationToken">A class passed to allow the function to be cancelled early</param>
    public async Task Handle(GetGroupAscendantRequest request, CancellationToken cancellationToken)
    {
        var message = new IpcMessage
        {
            Kind = "fd_group_ascendant",
            Args = new[]{ request.GroupId }
        };
        // .NET thinks the await before submitting to the Queue is superfluous...it is not
        await _ipc.Write(message, cancellationToken);
    }
}
#endregion GetGroupAscendantRequest

#region GetGroupDeviceListRequest
/// <summary>
/// Record class to encapsulate all the work transferring the GroupDeviceList from App to Service
/// </summary>
/// <param name="DeviceList">The device lists to send, serialized as JSON</param>
public record GetGroupDeviceListRequest(List<GroupDeviceList> DeviceList): IRequest;

/// <summary>
/// Internal class to physically receive the notification and process it
/// </summary>
internal class GetGroupDeviceListRequestHandler : IRequestHandler<GetGroupDeviceListRequest>
{
    private readonly DorriRoUiPipeServer _ipc;
    public GetGroupDeviceListRequestHandler(DorriRoUiPipeServer ipc)
    {
        _ipc = ipc;
    }

    public async Task Handle(GetGroupDeviceListRequest request, CancellationToken cancellationToken)
    {
        var message = new IpcMessage
        {
            Kind = "fd_group_device_list",
            Args = new []{JsonSerializer.Serialize<List<GroupDeviceList>>(request.DeviceList)}
        };
        // Ignore VS whinging that 'await' isn't needed because it actually is.
        await _ipc.Write(message, cancellationToken);
    }
}
#endregion GetGroupDeviceListRequest

#region GroupSearchRequest
/// <summary>
/// Record class used to dispatch the request to the App asking to hold a text search of the Groups
/// </summary>
/// <param name="SearchString">The string to search for</param>
public record GroupSearchRequest(string SearchString): IRequest;

internal class GroupSearchRequestHandler: IRequestHandler<GroupSearchRequest>
{
    private readonly DorriRoUiPipeServer _ipc;
    
    public GroupSearchRequestHandler(DorriRoUiPipeServer ipc)
    {
        _ipc = ipc;
    }
    
    public async Task Handle(GroupSearchRequest request, CancellationToken cancellationToken)
    {
        var message = new IpcMessage
        {
            Kind = "group_search",
            Args = new[]{request.SearchString}
        };
        // .NET thinks the await before submitting to the Queue is superfluous...it is not
        await _ipc.Write(message, cancellationToken);
    }
}
#endregion GroupSearchRequest
