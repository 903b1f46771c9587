using Application.Core.Options.ServerConfigs;
using Application.Features.FMD.FindMessages;
using Microsoft.Extensions.Options;

namespace Application.Features.FMD.Cache;

/// <summary>
/// Tracks server-side find sessions and manually added ones (SessionId 0), plus the currently
/// hunted device.
/// </summary>
public class FindSessionCache
{
	private readonly IOptionsMonitor<AgentLoginConfig> _agentLoginConfig;
	/// <summary>
	/// Static, so the lock is shared by every instance of this cache.
	/// </summary>
	private static readonly object LockObject = new object();


	private readonly List<FindSession> _findSessions = [];
	private readonly List<FindSession> _manuallyAddedSessions = [];

	public FindSession? CurrentHunt { get; set; }
	public int LostDevicesCount { get; set; }


	public FindSessionCache(IOptionsMonitor<AgentLoginConfig> agentLoginConfig)
	{
		_agentLoginConfig = agentLoginConfig;
	}

	public void StartHunt(string DeviceID)
	{
		// Server sessions are searched first, so they win over a manual session with the same
		// device id. An unknown id leaves CurrentHunt unchanged.
		lock (LockObject)
		{
			FindSession? session = _findSessions.Concat(_manuallyAddedSessions).FirstOrDefault(d => d.MissingDevice.DeviceId == DeviceID);
			if (session != null) { this.CurrentHunt = session; }
		}
	}
	public void StopHunt(string DeviceID)
	{
		// Only clears the hunt if it is for the given device.
		if (this.CurrentHunt != null && this.CurrentHunt.MissingDevice.DeviceId == DeviceID) { this.CurrentHunt = null; }
	}


	public List<FindDeviceInfo> LostDevices => _findSessions.Select(session => session.MissingDevice).ToList();
	public List<FindDeviceInfo> AddedLostDevices => _manuallyAddedSessions.Select(session => session.MissingDevice).ToList();

	public void AddFindSession(FindHuntStart huntInfo)
	{
		lock (LockObject)
		{
			string deviceId = huntInfo.HuntingDevice.DeviceId;
			//ignore if already exists
			if (_findSessions.Any(s => s.MissingDevice.DeviceId == deviceId))
			{
				return;
			}

			//if exists remove item from list
			//hunt request is sent from both ends, therefore hunt request from the other device might arrive ea than
			//inittiated session locally from user.
			//that is why we need to remove item from list
			if (_manuallyAddedSessions.Any(s => s.MissingDevice.DeviceId == deviceId))
			{
				var existingSession = _manuallyAddedSessions.First(s => s.MissingDevice.DeviceId == deviceId);
				_manuallyAddedSessions.Remove(existingSession);

				this.LostDevicesCount--;
			}

			var session = new FindSession
			{
				SessionId = huntInfo.SessionId,
				MissingDevice = huntInfo.HuntingDevice
			};

			// SessionId 0 marks a manually added session; every other value is a server session.
			if (huntInfo.SessionId == 0)
			{
				_manuallyAddedSessions.Add(session);
			}
			else
			{
				_findSessions.Add(session);
			}
			// Incremented once per new session; a replaced manual entry was decremented above, so
			// the net change is zero.
			this.LostDevicesCount++;
		}
	}
	public void RemoveFindSession(FindHuntMsg huntInfo)
	{
		lock (LockObject)
		{
			StopHunt(huntInfo.HuntingDeviceId);

			if (huntInfo.SessionId == 0)
			{
				_manuallyAddedSessions.RemoveAll(session => session.MissingDevice.DeviceId == huntInfo.HuntingDeviceId);
			}
			else
			{
				_findSessions.RemoveAll(session => session.MissingDevice.DeviceId == huntInfo.HuntingDeviceId);
			}

			// Decrements even when no session matched the id, floored at zero.
			if (LostDevicesCount > 0)
			{
				//decrement lost devices count since one of the sessions just got removed
				LostDevicesCount--;
			}
		}
	}
	public void UpdateHuntingDevices(List<FindSession> sessions)
	{
		lock (LockObject)
		{
			_findSessions.Clear();
			sessions.ForEach(session => _findSessions.Add(session));

			// Recomputed from both lists, which replaces any value set from FindStart.
			LostDevicesCount = this._findSessions.Count + this._manuallyAddedSessions.Count;
		}
	}

	public FindDeviceInfo? GetHuntingDeviceInfo(string DeviceID)
	{
		lock (LockObject)
		{
			// SingleOrDefault throws if two server sessions share a device id. Manual sessions are
			// not searched here.
			return LostDevices.SingleOrDefault(d => d.DeviceId == DeviceID);
		}
	}

	public FindSession? GetFindSession(string DeviceID)
	{
		lock (LockObject)
		{
			return _findSessions.Concat(_manuallyAddedSessions).FirstOrDefault(d => d.MissingDevice.DeviceId == DeviceID);
		}
	}

	//if profile does not contains any hunting devices, it cannot accept hunt request from other side, because 
	//the feature is not enabled. The found device list will only have 1 item -(current device), therefore 
	//we counter if locally enabled hunting devices are empty, we return false!
	public bool CanAcceptHuntRequest()
	{
		//no config means we can return true
		var configs = _agentLoginConfig.CurrentValue.LoginProfile;
		// No login profile means hunting is not restricted, so hunt requests are accepted.
		if (configs == null)
		{
			return true;
		}

		bool acceptHunt = false;
		// Accepted if any profile enables account hunt; an empty list returns false.
		foreach (var config in configs)
		{
			//hunt as accepted only if account has FD service 
			acceptHunt |= config.FdConfig.IsAccountHuntEnabled;
		}
		return acceptHunt;
	}
	public void RemoveAllManuallyAddedSessions()
	{
		lock (LockObject)
		{
			_manuallyAddedSessions.Clear();
			LostDevicesCount = _findSessions.Count;
		}
	}
}
