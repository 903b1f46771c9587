/*
 * Holds a found device's id, name and hunted flag read from JSON, plus a closeness level, with
 * display brushes looked up from application resources on every read.
 */
using System.Text.Json.Serialization;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using PRIDARA.WinUI.FindMyDevice.Models;

namespace PRIDARA.WinUI.FindMyDevice.Pages.AddDevice;

public record DeviceItem
{
    [JsonPropertyName("dId")]
    public string DeviceId { get; set; } = string.Empty;

    [JsonPropertyName("dName")]
    public string DeviceName { get; set; } = string.Empty;

    [JsonPropertyName("isHunted")]
    public int IsHunted { get; set; }

    public ClosenessLevel ClosenessLevel { get; set; }
    public SolidColorBrush ClosenessColor
    {
        // Levels other than VeryClose, Close or Distant fall back to the "white" brush.
        get =>
            ClosenessLevel switch
            {
                ClosenessLevel.VeryClose =>
                    (SolidColorBrush)Application.Current.Resources["fmd_veryclose_green"],
                ClosenessLevel.Close =>
                    (SolidColorBrush)Application.Current.Resources["fmd_close_green"],
                ClosenessLevel.Distant =>
                    (SolidColorBrush)Application.Current.Resources["fmd_distant"],
                _ => (SolidColorBrush)Application.Current.Resources["white"],
            };
    }

    /// <summary>
    /// Reuses the Distant closeness brush to mark hunted devices.
    /// </summary>
    public SolidColorBrush HuntedColor
    {
        get =>
            IsHunted == 1
                ? (SolidColorBrush)Application.Current.Resources["fmd_distant"]
                : (SolidColorBrush)Application.Current.Resources["white"];
    }
}
