using Application.Core.Options.ServerConfigs;
using Application.Features.FMD.FindMessages;
using Microsoft.Extensions.Options;

namespace Application.Features.FMD;
/// <summary>
/// Contain a singleton list of hunting session also usefull to ping in-app message
/// </summary>
public sealed class FindCache(IOptionsMonitor<AgentLoginConfig> agentLoginConfig)
{
    private readonly IOptionsMonitor<AgentLoginConfig> _agentLoginConfig = agentLoginConfig;
    // List of find sessions and query too
    // This list is updated from server to inject adition from other sessions
    private readonly List<FindSession> _findSessions = [];
    // This list contains devices that LOST (but no find session running)
    private readonly List<FindSession> _manuallyAddedSessions = [];

    // Currently running session
    public FindSession CurrentHunt { get; set; }
    public int LostDevicesCount { get; set; }
    private static readonly object LockObject = new();

    public void StartHunt(string DeviceID)
    {
        lock (LockObject)
        {
            // Find the session that matches the device ID
            var session = _findSessions.Concat(_manuallyAddedSessions)
                .FirstOrDefault(d => d.MissingDevice.DeviceId == DeviceID);

            // If the session is not null, set the current hunt to the found session
            if (session != null)
            {
                CurrentHunt = session;
            }
        }
    }
    public void StopHunt(string DeviceID)
    {
        // Check if the current hunt is the session that matches the device ID
        if (CurrentHunt != null && CurrentHunt.MissingDevice.DeviceId == DeviceID)
        {
            // Remove the current hunt if the device ID matches
            CurrentHunt = null;
        }
    }

    /// <summary>
    /// Returns the list of server-provided sessions.
    /// </summary>
    public List<FindDeviceInfo> LostDevices
    {
        get
        {
            var allSessions = new List<FindDeviceInfo>();
            // Add server sessions
            foreach (var session in _findSessions.Select(session => session.MissingDevice))
            {
                allSessions.Add(session);
            }

            return allSessions;
        }
    }

    /// <summary>
    /// Returns the list of manually added sessions.
    /// </summary>
    public List<FindDeviceInfo> AddedLostDevices
    {
        get
        {
            var allSessions = new List<FindDeviceInfo>();

            // Add manually added sessions
            foreach (var session in _manuallyAddedSessions.Select(session => session.MissingDevice))
            {
                allSessions.Add(session);
            }

            return allSessions;
        }
    }

    /// <summary>
    /// Adds a new find session to the cache.
    /// </summary>
    /// <param name="huntInfo">The hunt session to add.</param>
    public void AddFindSession(FindHuntStart huntInfo)
    {
        lock (LockObject)
        {
            string deviceId = huntInfo.HuntingDevice.DeviceId;

            // Check for duplicates in _findSessions
            if (_findSessions.Any(s => s.MissingDevice.DeviceId == deviceId))
            {
                return; // Skip if already in _findSessions
            }

            // Handle duplicates in _manuallyAddedSessions
            if (_manuallyAddedSessions.Any(s => s.MissingDevice.DeviceId == deviceId))
            {
                // Remove the duplicate from _manuallyAddedSessions
                var existingSession = _manuallyAddedSessions.First(s => s.MissingDevice.DeviceId == deviceId);
                _manuallyAddedSessions.Remove(existingSession);

                // Decrement LostDevicesCount to account for the removed session
                LostDevicesCount--;
            }

            // Create the new FindSession
            var findSession = new FindSession
            {
                SessionId = huntInfo.SessionId,
                MissingDevice = huntInfo.HuntingDevice
            };

            // Decide where to add the session
            if (huntInfo.SessionId == 0)
            {
                _manuallyAddedSessions.Add(findSession);
            }
            else
            {
                _findSessions.Add(findSession);
            }

            // Increment LostDevicesCount to include the new session
            LostDevicesCount++;
        }
    }


    /// <summary>
    /// Removes a find session from the cache.
    /// </summary>
    /// <param name="huntInfo">The hunt session to remove.</param>
    public void RemoveFindSession(FindHuntMsg huntInfo)
    {
        lock (LockObject)
        {
            StopHunt(huntInfo.HuntingDeviceId);
            int removed;
            // Check if the session is in the manually added list
            if (huntInfo.SessionId == 0)
            {
                removed = _manuallyAddedSessions.RemoveAll(session => session.MissingDevice.DeviceId == huntInfo.HuntingDeviceId);
            }
            else
            {
                removed = _findSessions.RemoveAll(session => session.MissingDevice.DeviceId == huntInfo.HuntingDeviceId);
            }

            if (removed > 0 && LostDevicesCount > 0)
                LostDevicesCount--;
        }
    }

    /// <summary>
    /// Updates the list of find sessions.
    /// </summary>
    /// <param name="sessions">The new list of find sessions.</param>
    public void UpdateHuntingDevices(List<FindSession> sessions)
    {
        lock (LockObject)
        {
            // Clear existing server sessions
            _findSessions.Clear();

            // Add new server sessions
            sessions.ForEach(session => _findSessions.Add(session));
            // Update the LostDevicesCount to include manually added sessions
            LostDevicesCount = _findSessions.Count + _manuallyAddedSessions.Count;
        }
    }

    /// <summary>
    /// Fetches the find information of a hunting device by its ID.
    /// </summary>
    /// <param name="DeviceID">The ID of the device to search for.</param>
    /// <returns>The find device information or null if not found.</returns>
    public FindDeviceInfo? GetHuntingDeviceInfo(string DeviceID)
    {
        lock (LockObject)
        {
            // Access _findSessions safely within lock
            var findDeviceInfo = LostDevices.SingleOrDefault(d => d.DeviceId == DeviceID);
            return findDeviceInfo;
        }
    }

    /// <summary>
    /// Get find session
    /// </summary>
    /// <param name="DeviceID">The ID of the device to search for.</param>
    /// <returns>The find session or null if not found.</returns>
    public FindSession? GetFindSession(string DeviceID)
    {
        lock (LockObject)
        {
            // Access _findSessions safely within lock
            var findSession = _findSessions.Concat(_manuallyAddedSessions)
                .FirstOrDefault(d => d.MissingDevice.DeviceId == DeviceID);
            return findSession;
        }
    }

    public bool CanAcceptHuntRequest()
    {
        var agentConfigs = _agentLoginConfig.CurrentValue.LoginProfile;

        if (agentConfigs is null) //when moving to the next page  the updated agentloginconfig is empty
            return true;

        bool fdOption = false;

        foreach (var agentConfig in agentConfigs)
        {
            var fdConfig = agentConfig.FdConfig; //the FD option
            fdOption |= fdConfig.IsAccountHuntEnabled;   //the FD Account Option

        }

        return fdOption;
    }

    public void RemoveAllManuallyAddedSessions()
    {
        lock (LockObject)
        {
            // Clear existing added sessions
            _manuallyAddedSessions.Clear();
            // Update the LostDevicesCount to include manually added sessions
            LostDevicesCount = _findSessions.Count;
        }
    }
}
