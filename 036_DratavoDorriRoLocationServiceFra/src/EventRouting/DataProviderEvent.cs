namespace Dratavo.DorriRo.LocationService.Framework.Contracts.EventRouting;

/// <summary>
///     Contains data related to a data provider CRUD operation.
/// </summary>
public record DataProviderEvent
{
	/// <summary>
	///     Initializes a new instance of <see cref="DataProviderEvent" />.
	/// </summary>
	public DataProviderEvent() => DataProviderIds = Array.Empty<Guid>();

	/// <summary>
	///     Initializes a new instance of <see cref="DataProviderEvent" />.
	/// </summary>
	/// <param name="type">The type of CRUD event.</param>
	/// <param name="dataProviderId">The <see cref="Guid" /> of the data provider.</param>
	public DataProviderEvent(CrudEventType type, Guid dataProviderId)
	{
		Type = type;

		// A single provider ID becomes a one-element array so consumers always read
		// DataProviderIds as a list.
		DataProviderIds = new[] { dataProviderId };
	}

	/// <summary>
	///     Initializes a new instance of <see cref="DataProviderEvent" />.
	/// </summary>
	/// <param name="type">The type of CRUD event.</param>
	/// <param name="dataProviderIds">The ID's of the data providers that were affected.</param>
	public DataProviderEvent(CrudEventType type, Guid[] dataProviderIds)
	{
		// The array is stored as passed, not copied, so later changes by the caller show through;
		// null is not replaced here.
		Type = type;
		DataProviderIds = dataProviderIds;
	}

	/// <summary>
	///     Represents the CRUD operation type.
	/// </summary>
	public CrudEventType Type { get; set; }

	/// <summary>
	///     Array of data provider ID's changed.
	/// </summary>
	public Guid[] DataProviderIds { get; set; }
}
