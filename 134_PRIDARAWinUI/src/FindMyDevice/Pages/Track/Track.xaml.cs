/*
 * Declares a record that pairs a string tag with an untyped payload, and string constants naming
 * kinds of finder data: signal strength, battery level, location and BLE communication status.
 */
using MediatR;

using Microsoft.Extensions.Configuration;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

using Serilog;

using PRIDARA.WinUI.FindMyDevice.Models;
using PRIDARA.WinUI.FindMyDevice.Requests;
using PRIDARA.WinUI.Services;

using WinUIEx;

namespace PRIDARA.WinUI.FindMyDevice.Pages.Track
{
    public record TrackModel
    {
        public required string Type { get; set; }
        /// <summary>
        /// Data is typed as object, so a reader has to cast it according to the Type tag.
        /// </summary>
        public required object Data { get; set; }
    }
    
    public record FinderDataType
    {
        public const string SIGNAL_STRENGTH = "signal_strength";
        public const string BATTERY_LEVEL = "battery_level";
        public const string LOCATION = "location";
        public const string BLECOMMSTATUS = "ble_comm";
    }
}
