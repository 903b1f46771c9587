/*
 * Holds LiveView API defaults: a ten-second timeout and a save-session window of 480, which is
 * also exposed as an already-completed task.
 */
namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds.LiveViewApi;

internal sealed class LiveViewApiSettings
{
    public TimeSpan ApiTimeout { get; set; } = TimeSpan.FromSeconds(10);

    public int DefaultSaveSessionWindow { get; set; } = 480;

    public Task<int> GetDefaultSaveSessionWindow() => Task.FromResult(DefaultSaveSessionWindow);
}
