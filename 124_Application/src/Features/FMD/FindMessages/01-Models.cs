/*
 * Defines JSON message shapes: requests keyed by a device id that carry a group filter, a search
 * string, a parent list or reference ids, plus one response that lists devices. The short wire
 * names come from JsonPropertyName, so renaming a C# property leaves the JSON unchanged, while
 * editing an attribute string changes the wire format. Filters nest as a DeviceGroupList holding
 * Filter entries.
 */
using System.Text.Json.Serialization;

namespace Application.Features.FMD.FindMessages;
public record Filter
{
	[JsonPropertyName("ref")]
	public string Reference { get; set; } = string.Empty;
	[JsonPropertyName("ac")]
	public bool AllChildren { get; set; }
}

internal record GetDeviceGroup : FindMessage
{
	[JsonPropertyName("dId")]
	public required string DeviceId { get; set; }

	/// <summary>
	/// Marked required, so an object initializer must still set it even though it defaults to an
	/// empty list.
	/// </summary>
	[JsonPropertyName("parentLst")]
	public required List<string> ParentList { get; set; } = [];

	/// <summary>
	/// Has no initializer, so it stays null unless it is set or present in the JSON.
	/// </summary>
	[JsonPropertyName("filter")]
	public DeviceGroupList Filter { get; set; }
}

public record GetDevicesByFilter : FindMessage
{
	[JsonPropertyName("dId")]
	public string DeviceId { get; set; } = string.Empty;

	[JsonPropertyName("selectedFilter")]
	public DeviceGroupList SelectionFilter { get; set; }

	[JsonPropertyName("filter")]
	public DeviceGroupList Filter { get; set; }
}

public record DeviceGroupList
{
	[JsonPropertyName("dgLst")]
	public List<Filter> Groups { get; set; } = [];
}

public record GetDevicesByFilterResp : FindMessage
{
	[JsonPropertyName("deviceInfoLst")]
	public List<GroupDeviceInfo> Devices { get; set; } = [];
}

public record GroupDeviceInfo
{
	[JsonPropertyName("dId")]
	public string DeviceId { get; set; } = string.Empty;
	
	[JsonPropertyName("dName")]
	public string DeviceName { get; set; } = string.Empty;
	
	/// <summary>
	/// Typed as int, so a JSON true or false here would fail to deserialize.
	/// </summary>
	[JsonPropertyName("isHunted")]
	public int IsHunted { get; set; }
}

public record GetGroupAscendant : FindMessage
{
	[JsonPropertyName("dId")]
	public string DeviceId { get; set; } = string.Empty;

	[JsonPropertyName("parentLst")]
	public required List<string> ParentList { get; set; } = [];

	[JsonPropertyName("filter")]
	public DeviceGroupList Filter { get; set; }
}

internal record GetGroupInfo : FindMessage
{
	[JsonPropertyName("dId")]
	public required string DeviceId { get; set; }

	[JsonPropertyName("refIds")]
	public List<string> ReferenceIds { get; set; } = [];
}

public record GroupSearch : FindMessage
{
	[JsonPropertyName("dId")]
	public string DeviceId { get; set; } = string.Empty;

	[JsonPropertyName("search")]
	public string SearchString { get; set; } = string.Empty;

	[JsonPropertyName("filter")]
	public DeviceGroupList Filter { get; set; }
}
