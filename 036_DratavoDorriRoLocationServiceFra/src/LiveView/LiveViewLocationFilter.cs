using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using Dratavo.DorriRo.LocationService.Framework.Contracts.Comm;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;

/// <summary>
/// Request to create a new live view session
/// </summary>
public record LiveViewLocationFilter
{
    /// <summary>
    /// Explicit backing fields are copied by the protected copy constructor, which the record's
    /// with-expressions use.
    /// </summary>
    private readonly int _sessionId;
    private readonly Guid _floorId;
    private readonly LocationServiceClientId _clientId;
    private readonly IReadOnlyCollection<string> _deviceIds;

    /// <summary>
    /// Identifier for the session
    /// </summary>
    public required int SessionId
    {
        get => _sessionId;
        init => _sessionId = value;
    }

    /// <summary>
    /// Empty string is interpreted as all floors
    /// </summary>
    public Guid FloorId
    {
        get => _floorId;
        init => _floorId = value;
    }

    /// <summary>
    /// Identifies the client via its Dratavo.Mes.Id - Device id string
    /// </summary>
    public required LocationServiceClientId ClientId
    {
        get => _clientId;
        init => _clientId = value;
    }

    /// <summary>
    /// The filters for device relevance. The collection is optional and an empty collection is considered as all devices.
    /// If any of the devices are associated with another session, that device will be moved to the new session.
    /// </summary>
    public IReadOnlyCollection<string> DeviceIds
    {
        get => _deviceIds;
        init => _deviceIds = value;
    }

    /// <summary>
    /// The copy constructor must state that required members are set, otherwise with-expressions
    /// would fail to compile against the required SessionId and ClientId.
    /// </summary>
    [SetsRequiredMembers]
    protected LiveViewLocationFilter(LiveViewLocationFilter original)
    {
        _sessionId = original._sessionId;
        _floorId = original._floorId;
        _clientId = original._clientId;
        // The device collection reference is shared with the original, not copied.
        _deviceIds = original._deviceIds;
    }

    /// <summary>
    /// Defaulting to an empty list means all devices when the caller omits DeviceIds.
    /// </summary>
    public LiveViewLocationFilter() => _deviceIds = new List<string>();
}
