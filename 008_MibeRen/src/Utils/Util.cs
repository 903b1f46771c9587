/*
 * Static helpers for the view models: GetResourceString looks up a localized string through the
 * view-independent ResourceLoader, and GetSockInfo returns a fixed string.
 */
using Windows.ApplicationModel.Resources;
using Microsoft.UI.Xaml.Controls;
using Serilog;
using Serilog.Core;
using Serilog.Sinks.File;
using Serilog.Formatting;
using Serilog.Events;
using Microsoft.Win32;
using MibeRen.Models;
using MibeRen.Providers;
using Dratavo.XTSocket;

namespace MibeRen.Utils;

abstract class Util
{
    public static string GetSockInfo() {
        return "laptop.smartbattery:XXXXX";
    }
    public static string GetResourceString(string key)
    {
        return ResourceLoader.GetForViewIndependentUse().GetString(key);
    }
}
