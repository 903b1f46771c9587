/*
 * Carries one live view entry's fields as a record, so entries with equal values compare equal.
 */
namespace PRIDARA.WinUI.Pages.LiveView;

public record LiveViewModel
{
	public required string Name { set; get; }
	/// <summary>
	/// Init-only: unlike the other members, it cannot change after creation.
	/// </summary>
	public required int Type { init; get; }
	public required int Id { set; get; }
	public required string Status { set; get; }
	public required string StartTime { set; get; }
	public required int StdTopics { get; set; }
	public required int CustomTopics { get; set; }
	public required int SharedTopics { get; set; }
	public required bool IsOutsideFence { get; set; }
}
