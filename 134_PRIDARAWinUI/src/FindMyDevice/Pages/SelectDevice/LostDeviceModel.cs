/*
 * Holds one lost device's data for the device-selection list and derives display values from
 * Distance: a closeness level, a matching colour brush from the app resources, and a distance
 * text.
 */
using System.Runtime.CompilerServices;
using PRIDARA.WinUI.FindMyDevice.Models;
using PRIDARA.WinUI.Helpers;

namespace PRIDARA.WinUI.FindMyDevice.Pages.SelectDevice;

public record LostDeviceModel
{

    public required string Name { get; set; }
    public required string ID { get; set; }
    public required string Group { get; set; }
    public required Coordinate Location { get; set; }
    public required bool IsManuallyAdded { get; set; }
    public required double Distance { get; set; }
    /// <summary>
    /// Below 5 gives VeryClose, 5 up to under 10 gives Close, and negative values or 10 and above
    /// give Distant; for example, 7.3 is Close.
    /// </summary>
    public ClosenessLevel ClosenessLevel
    {
        get
        {
            if (Distance < 0)
            {
                return ClosenessLevel.Distant;
            }
            else if (Distance < 5)
            {
                return ClosenessLevel.VeryClose;
            }
            else if (Distance < 10)
            {
                return ClosenessLevel.Close;
            }
            else
            {
                return ClosenessLevel.Distant;
            }
        }
    }
    /// <summary>
    /// Uses the same thresholds as ClosenessLevel, so both must change together.
    /// </summary>
    public Microsoft.UI.Xaml.Media.SolidColorBrush ClosenessColor
    {
        get
        {
            if (Distance < 0)
            {
                return (Microsoft.UI.Xaml.Media.SolidColorBrush)Microsoft.UI.Xaml.Application.Current.Resources["fmd_distant"];
            }
            else if (Distance < 5)
            {
                return (Microsoft.UI.Xaml.Media.SolidColorBrush)Microsoft.UI.Xaml.Application.Current.Resources["fmd_veryclose_green"];
            }
            else if (Distance < 10)
            {
                return (Microsoft.UI.Xaml.Media.SolidColorBrush)Microsoft.UI.Xaml.Application.Current.Resources["fmd_close_green"];
            }
            else
            {
                return (Microsoft.UI.Xaml.Media.SolidColorBrush)Microsoft.UI.Xaml.Application.Current.Resources["fmd_distant"];
            }
        }
    }
    /// <summary>
    /// Values above -1 and under 1000 are cut to whole metres (999.7 gives "999 m"). From 1000 up,
    /// they show kilometres with one decimal (1500 gives "1.5 km"). Anything else gets the
    /// localized unknown text.
    /// </summary>
    public string DistanceText => Distance switch
    {
        > -1 and < 1000 => $"{(int)Distance} m",
        > -1 and >= 1000 => $"{Distance / 1000:0.0} km",
        _ => Microsoft.Extensions.DependencyInjection.ServiceProviderServiceExtensions.GetRequiredService<ResourceManager>(App.Services).Get("unknown")
    };

}
