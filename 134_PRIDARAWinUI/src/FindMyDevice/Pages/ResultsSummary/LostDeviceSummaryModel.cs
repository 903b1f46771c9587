/*
 * Holds the summary shown for one lost device: connection state, closeness, battery, model,
 * network and location. Three read-only brush properties turn that state into display colours.
 * Each one looks up a SolidColorBrush by key in Application.Current.Resources every time it is
 * read, so the keys must exist in the app's resources.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using PRIDARA.WinUI.FindMyDevice.Models;

namespace PRIDARA.WinUI.FindMyDevice.Pages.ResultsSummary;

public record LostDeviceSummaryModel
{
    public bool IsConnected { get; set; }
    public ClosenessLevel ClosenessLevel { get; set; }
    public int BatteryLevel { get; set; }
    public string Model { get; set; } = string.Empty;
    public LostDeviceNetworkInfo Network { get; set; }
    public LostDeviceLocationInfo Location { get; set; }

    public SolidColorBrush ConnectedColor
    {
        get
        {
            return this.IsConnected
                ? (SolidColorBrush)Application.Current.Resources["fmd_close_green"]
                : (SolidColorBrush)Application.Current.Resources["fmd_red"];
        }
    }

    public SolidColorBrush ProximityColor
    {
        get
        {
            // Any ClosenessLevel value not listed here gets the same brush as Distant.
            return this.ClosenessLevel switch
            {
                ClosenessLevel.VeryClose => (SolidColorBrush)Application.Current.Resources["fmd_veryclose_green"],
                ClosenessLevel.Close => (SolidColorBrush)Application.Current.Resources["fmd_close_green"],
                ClosenessLevel.Distant => (SolidColorBrush)Application.Current.Resources["fmd_distant"],
                _ => (SolidColorBrush)Application.Current.Resources["fmd_distant"]
            };
        }
    }

    public SolidColorBrush BatteryColor
    {
        get
        {
            var level = BatteryLevel;

            // The bands are below 10, 10 to 50 inclusive, and above 50. For example, 9 gives
            // fmd_red, both 10 and 50 give fmd_close_green, and 51 gives fmd_veryclose_green.
            // Negative values also fall in the red band.
            if (level < 10)
            {
                return (SolidColorBrush)Application.Current.Resources["fmd_red"];
            }
            else if (level <= 50)
            {
                return (SolidColorBrush)Application.Current.Resources["fmd_close_green"];
            }
            else
            {
                return (SolidColorBrush)Application.Current.Resources["fmd_veryclose_green"];
            }
        }
    }
}
