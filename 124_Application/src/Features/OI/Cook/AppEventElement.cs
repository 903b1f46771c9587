/*
 * Describes one app event entry; all nine properties are required, so an object initializer must
 * set each, and as a class it compares by reference.
 */
namespace Application.Features.OI.Cook;

public class AppEventElement
{
    public required string PackageName { get; set; }
    public required string AppName { get; set; }
    public required long VersionCode { get; set; }
    public required string VersionName { get; set; }
    public required long EventTime { get; set; }
    public required int EventType { get; set; }
    public required bool IsSystem { get; set; }
    public required bool IsBrowser { get; set; }
    public required long AppStorage { get; set; }
}
