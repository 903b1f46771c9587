/*
 * Holds the last-known device state for find features: location, battery level, BSSID and two
 * subscription flags, each read and written through internal accessors. The sent location is a
 * separate field, so callers can tell whether the latest location differs from what was last sent.
 */
using Domain.ValueObjects;

namespace Application.Features.FMD.Cache;

public class FindProfileCache
{
	/// <summary>
	/// Stays -1 until SetLatestBatteryLevel is called, so readers can tell that no level has been
	/// recorded yet.
	/// </summary>
	private int _lastKnownBatteryLevel = -1;
	private string _lastKnownBssid = string.Empty;
	private Coordinate _lastKnownLocation;
	private Coordinate _lastSendLocation;
	private bool _isFindMonitorsSubscribed;
	private bool _isLocationFindMonitorSubscribed;

	internal void SetLatestLocation(Coordinate coordinate)
	{
		_lastKnownLocation = coordinate;
	}
	internal Coordinate GetLatestLocation()
	{
		return _lastKnownLocation;
	}
	/// <summary>
	/// Copies whatever SetLatestLocation last stored, so call that first. Later SetLatestLocation
	/// calls replace only the latest field and leave this one as it was.
	/// </summary>
	internal void SetSendLocation()
	{
		_lastSendLocation = _lastKnownLocation;
	}
	internal Coordinate GetSendLocation()
	{
		return _lastSendLocation;
	}

	internal void SetLatestBatteryLevel(int level)
	{
		_lastKnownBatteryLevel = level;
	}
	internal int GetLatestBatteryLevel()
	{
		return _lastKnownBatteryLevel;
	}
	internal void SetLatestKnownBssid(string bssid)
	{
		_lastKnownBssid = bssid;
	}
	internal string GetLatestKnownBssid()
	{
		return _lastKnownBssid;
	}
	internal void SetFindMonitorsSubscribtion(bool subscribe)
	{
		_isFindMonitorsSubscribed = subscribe;
	}
	internal bool IsFindMonitorsSubscribed => _isFindMonitorsSubscribed;

	internal void SetFindLocationSubscribtion(bool subscribe)
	{
		_isLocationFindMonitorSubscribed = subscribe;
	}
	internal bool IsFindLocationSubscribed => _isLocationFindMonitorSubscribed;
}
