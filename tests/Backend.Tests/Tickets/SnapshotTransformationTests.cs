using Unity;
using Xunit;
using Dratavo.DorriRo.Service.Contracts.Snapshot;
using Dratavo.DorriRo.Service.Ticket.RestApi;
using Dratavo.DorriRo.Service.Ticket.RestApi.Providers;

namespace Backend.Tests.Tickets;

/// <summary>
/// The snapshot transformation that AddTicketService registers: which sections a snapshot keeps and how its dates show.
/// </summary>
public sealed class SnapshotTransformationTests
{
    private static ISnapshotTransformationProvider Transformation()
    {
        var container = new UnityContainer();
        container.AddTicketService();
        return container.Resolve<ISnapshotTransformationProvider>();
    }

    private static SnapshotModel Taken() => new()
    {
        DeviceId = "d1",
        Sections =
        {
            ["Details"] = new SnapshotSection
            {
                Properties = { ["LastCheckIn"] = new SnapshotProperty { DisplayName = "Last check-in", Value = new DateTime(2026, 1, 2, 10, 0, 0, DateTimeKind.Utc) } },
                Rows = { new() { ["Name"] = new SnapshotProperty { Value = "b" } }, new() { ["Name"] = new SnapshotProperty { Value = "a" } } },
            },
            ["Notes"] = new SnapshotSection { Properties = { ["Text"] = new SnapshotProperty { Value = "private" } } },
        },
    };

    [Fact]
    public void OnlyTheSelectedSectionsAreKeptUnderTheirNewKeys()
    {
        var shown = Transformation().TransformSnapshot(Taken(), new Dictionary<string, string> { ["Details"] = "DeviceDetails" });

        var section = Assert.Single(shown.Sections);
        Assert.Equal("DeviceDetails", section.Key);
        Assert.Equal("d1", shown.DeviceId);
        Assert.Equal(["b", "a"], section.Value.Rows.Select(row => row["Name"].Value));
    }

    [Fact]
    public void DatesAreShownInTheViewersTimeZone()
    {
        var transformation = Transformation();
        transformation.DisplayOptions = new SnapshotDisplayOptions { TimeZoneOffset = 90 };

        var shown = transformation.TransformSnapshot(Taken(), new Dictionary<string, string> { ["Details"] = "Details" });

        var property = shown.Sections["Details"].Properties["LastCheckIn"];
        Assert.Equal("Last check-in", property.DisplayName);
        Assert.Equal("2026-01-02 11:30:00", property.Value);
    }
}
