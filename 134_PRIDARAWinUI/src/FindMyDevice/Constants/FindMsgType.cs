/*
 * Names the message types of a device hunt and maps each type string to display text, using the
 * ResourceManager resolved from the app's service container.
 */
using Microsoft.Extensions.DependencyInjection;

namespace PRIDARA.WinUI.FindMyDevice.Constants;

public class FindMsgType
{
    public const string FIND_HUNT_START = "FindHuntStart";
    public const string FIND_HUNT_BEGIN = "FindHuntBegin";
    public const string FIND_HUNT_FOUND = "FindHuntFound";
    public const string FIND_HUNT_STOP = "FindHuntStop";
    public const string FIND_HUNT_INFO = "FindHuntInfo";

    /// <summary>
    /// Matching is exact and case-sensitive. Null or any unlisted string falls to the default
    /// branch and gets the text for the unknown key. The keys do not all follow the type names:
    /// FIND_HUNT_FOUND uses fd_found and FIND_HUNT_INFO uses fd_message.
    /// </summary>
    public static string GetDisplayName(string type)
    {
        switch (type)
        {
            case FIND_HUNT_START:
                return App.Services.GetRequiredService<PRIDARA.WinUI.Helpers.ResourceManager>().Get("fd_hunt_start");
            case FIND_HUNT_BEGIN:
                return App.Services.GetRequiredService<PRIDARA.WinUI.Helpers.ResourceManager>().Get("fd_hunt_begin");
            case FIND_HUNT_FOUND:
                return App.Services.GetRequiredService<PRIDARA.WinUI.Helpers.ResourceManager>().Get("fd_found");
            case FIND_HUNT_STOP:
                return App.Services.GetRequiredService<PRIDARA.WinUI.Helpers.ResourceManager>().Get("fd_hunt_stop");
            case FIND_HUNT_INFO:
                return App.Services.GetRequiredService<PRIDARA.WinUI.Helpers.ResourceManager>().Get("fd_message");
            default:
                return App.Services.GetRequiredService<PRIDARA.WinUI.Helpers.ResourceManager>().Get("unknown");
        }
    }
}
