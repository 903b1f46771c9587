/*
 * Builds the labelled lines of the system info view. Each property joins a localized label with a
 * value from SystemData, the OS, the entry assembly or the XTSocket library, and the value is read
 * again on each get.
 */
using System;
using System.Reflection;
using Dratavo.XTSocket;
using MibeRen.Models;
using MibeRen.Utils;

namespace MibeRen.ViewModels;

public class SystemInfoViewModel
{
    private SystemData _data;

    public SystemInfoViewModel(SystemData data)
    {
        _data = data;
    }

    public string Manufacturer
    {
        get { return $"{Util.GetResourceString("manufacturer")} {_data.Manufacturer}"; }
    }

    public string Model
    {
        get { return $"{Util.GetResourceString("device_model")} {_data.Model}"; }
    }

    public string OsVersion
    {
        get { return $"{Util.GetResourceString("device_os")} {Environment.OSVersion}"; }
    }

    public string AppVersion
    {
        // If there is no entry assembly, the line shows only the label followed by a space.
        get { return $"{Util.GetResourceString("app_version")} {Assembly.GetEntryAssembly()?.GetName().Version}"; }
    }

    public string XtSockVersion
    {
        get { return $"{Util.GetResourceString("xt_sock_version")} {Constants.Host}.{Constants.Type}:{typeof(IXtSocket).Assembly.GetName().Version.ToString()}"; }
    }
}
