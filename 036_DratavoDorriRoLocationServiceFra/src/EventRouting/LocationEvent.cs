using System.Text;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.EventRouting;

/// <summary>
///     Contains data related to a location CRUD operation.
/// </summary>
public sealed record LocationEvent
{
	/// <summary>
	///     Initializes a new instance of <see cref="LocationEvent" />.
	/// </summary>
	public LocationEvent()
	{
		LocationIds = Array.Empty<Guid>();
		DataProviderIds = Array.Empty<Guid>();
	}

	/// <summary>
	///     Initializes a new instance of <see cref="LocationEvent" />.
	/// </summary>
	/// <param name="type">The type of CRUD event.</param>
	/// <param name="locationId">The <see cref="Guid" /> of the location.</param>
	/// <param name="dataProviderId">The <see cref="Guid" /> of the data provider.</param>
	/// <param name="isFloorChange">Indicates whether the location event is a result of a change in floor.</param>
	public LocationEvent(CrudEventType type, Guid locationId, Guid? dataProviderId, bool isFloorChange = false)
	{
		Type = type;
		// Only LocationIds is wrapped; DataProviderIds stays null when no provider ID is given.
		LocationIds = new[] { locationId };
		IsFloorChange = isFloorChange;

		if (dataProviderId.HasValue)
		{
			DataProviderIds = new[] { dataProviderId.Value };
		}
	}

	/// <summary>
	///     Initializes a new instance of <see cref="LocationEvent" />.
	/// </summary>
	/// <param name="type">The type of CRUD event.</param>
	/// <param name="locationIds">The <see cref="Guid" /> of the location.</param>
	/// <param name="dataProviderIds">The <see cref="Guid" /> of the data provider.</param>
	public LocationEvent(CrudEventType type, Guid[] locationIds, Guid[] dataProviderIds)
	{
		Type = type;
		LocationIds = locationIds;

		// A null array leaves DataProviderIds unset, which is null in this constructor, not empty.
		if (dataProviderIds is not null)
		{
			DataProviderIds = dataProviderIds;
		}
	}

	/// <summary>
	///     Represents the CRUD operation type.
	/// </summary>
	public CrudEventType Type { get; set; }

	/// <summary>
	///     Array of location ID's related to the event.
	/// </summary>
	public Guid[] LocationIds { get; set; }

	/// <summary>
	///     Array of data provider ID's related to the event.
	/// </summary>
	public Guid[] DataProviderIds { get; set; }

	/// <summary>
	///     Indicates whether the location event is a result of a change in floor.
	/// </summary>
	public bool IsFloorChange { get; set; }

	/// <summary>
	/// Replaces the record's generated member printing so ToString lists the IDs instead of the
	/// array type names.
	/// </summary>
	private bool PrintMembers(StringBuilder builder)
	{
		// IsFloorChange is left out of the printed text.
		builder.Append($"{nameof(Type)}:{Type}");
		
		builder.Append(", LocationIds:[");
		builder.AppendJoin(", ", LocationIds);
		builder.Append(']');

		builder.Append(", DataProviderIds:[");
		// DataProviderIds can be null after the constructors above, so it prints as empty brackets
		// rather than throwing.
		builder.AppendJoin(", ", DataProviderIds ?? []);
		builder.Append(']');

		return true;
	}
}
