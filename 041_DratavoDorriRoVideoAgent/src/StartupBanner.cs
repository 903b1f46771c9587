/*
 * Writes one multi-line Info entry describing the application and its environment: product,
 * version, build type, process and user details, and machine and runtime settings. All values are
 * gathered first and then formatted into a StringBuilder. Most helpers catch their own errors and
 * return a fallback, and any other exception is logged as an error and swallowed, so the banner
 * never stops startup.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Principal;
using System.Runtime;
using System.Text;
using log4net;
using System.Runtime.InteropServices;

namespace Dratavo.DorriRo.VideoAgent;

public static class StartupBanner
{
    public static void Write(ILog programLog)
    {
        // The null check sits outside the try, so a missing log throws to the caller instead of
        // being swallowed.
        ArgumentNullException.ThrowIfNull(programLog, nameof(programLog));

        try
        {
            // The executing assembly is used when there is no entry assembly.
            var asm = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
        
            string productName = GetProductName(asm);
        
            string appVersion = GetApplicationVersion(asm);

            string buildConfiguration = GetBuildConfiguration(asm);

            // ProcessPath is null when the path is unavailable; the assembly's location is
            // reported instead.
            string exePath = Environment.ProcessPath ?? asm.Location;

            string dotnetFwk = System.Runtime.InteropServices.RuntimeInformation
                                      .FrameworkDescription.Trim();

            string currentDir = Environment.CurrentDirectory;

            string processArch = RuntimeInformation.ProcessArchitecture.ToString();

            bool isInteractive = Environment.UserInteractive;

            bool isElevated = IsAdmin();

            string domainUser = GetDomainUser();

            string cmdLine = Environment.CommandLine;

            string fqdn = GetFqdn();

            int cpuCount = Environment.ProcessorCount;

            string osDesc = RuntimeInformation.OSDescription.Trim();

            string timeZone = TimeZoneInfo.Local.StandardName;

            string culture = CultureInfo.CurrentCulture.Name;

            string uiCulture = CultureInfo.CurrentUICulture.Name;

            string gcMode = GCSettings.IsServerGC ? "Server GC" : "Workstation GC";

            int pid = Environment.ProcessId;

            // WorkingSet is in bytes, and dividing by 1,048,576 gives megabytes rounded to one
            // decimal. For example, 55,050,240 bytes gives 52.5.
            double wsMb  = Math.Round(Environment.WorkingSet / 1_048_576.0, 1);

            var sb = new StringBuilder();

            // Interpolating with InvariantCulture keeps numbers in the same format whatever the
            // machine's culture, so 52.5 never appears as 52,5.
            sb.AppendLine(CultureInfo.InvariantCulture, $"=== Starting {productName} ===");

            sb.AppendLine("Application Info");
            sb.AppendLine(CultureInfo.InvariantCulture, $"  Product name      : {productName}");
            sb.AppendLine(CultureInfo.InvariantCulture, $"  Version/build     : {appVersion} ({buildConfiguration})");
            sb.AppendLine(CultureInfo.InvariantCulture, $"  EXE location      : {exePath}");
            sb.AppendLine(CultureInfo.InvariantCulture, $"  Target framework  : {dotnetFwk}");
            sb.AppendLine(CultureInfo.InvariantCulture, $"  Working directory : {currentDir}");
            sb.AppendLine(CultureInfo.InvariantCulture, $"  Process Arch      : {processArch}");
            sb.AppendLine(CultureInfo.InvariantCulture, $"  Is Interactive    : {isInteractive}");
            sb.AppendLine(CultureInfo.InvariantCulture, $"  Is Elevated       : {isElevated}");
            sb.AppendLine(CultureInfo.InvariantCulture, $"  Domain\\User       : {domainUser}");
            sb.AppendLine(CultureInfo.InvariantCulture, $"  Command line      : {cmdLine}");
            sb.AppendLine();
            sb.AppendLine("Environment Info");
            sb.AppendLine(CultureInfo.InvariantCulture, $"  Machine FQDN      : {fqdn}");
            sb.AppendLine(CultureInfo.InvariantCulture, $"  CPU count         : {cpuCount}");
            sb.AppendLine(CultureInfo.InvariantCulture, $"  Operating system  : {osDesc}");
            sb.AppendLine(CultureInfo.InvariantCulture, $"  Time zone         : {timeZone}");
            sb.AppendLine(CultureInfo.InvariantCulture, $"  Culture/Locale    : {culture} / {uiCulture}");
            sb.AppendLine(CultureInfo.InvariantCulture, $"  .NET runtime      : {dotnetFwk}");
            sb.AppendLine(CultureInfo.InvariantCulture, $"  GC mode           : {gcMode}");
            sb.AppendLine(CultureInfo.InvariantCulture, $"  PID/WorkingSetMB  : {pid} / {wsMb}MB");

            programLog.Info(sb.ToString());
        }

        catch (Exception ex)
        {
            programLog.Error("Error occurred while logging system information", ex);
        }
    }

    private static string GetApplicationVersion(Assembly assembly)
    {
        // 1. Try to get Informational Version first (includes git commit hash, build metadata)
        string? infoVersion = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;

        // 2. Fallback to the assembly version if info version doesn't exist
        if (infoVersion == null)
        {
            // Version is null when the assembly carries none, and "unknown" is reported in that
            // case.
            infoVersion = assembly.GetName().Version?.ToString() ?? "unknown";
        }
        
        return infoVersion;
    }

    private static string GetProductName(Assembly assembly)
    {
        // Falls back to the assembly's simple name when no product attribute is set.
        return assembly.GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? assembly.GetName().Name;
    }

    private static string GetBuildConfiguration(Assembly assembly)
    {
        try
        {
            var attrs = assembly.GetCustomAttributes(typeof(DebuggableAttribute), false)
                                .OfType<DebuggableAttribute>()
                                .FirstOrDefault();

            // DebuggingFlags is a bit mask; the build counts as Debug when the Default bit is set.
            if (attrs != null && (attrs.DebuggingFlags & DebuggableAttribute.DebuggingModes.Default) != 0)
            {
                return "Debug";
            }

            var infoVersion = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
            // A version string containing "Debug" in any letter case, such as "2.1.0-debug", also
            // marks the build as Debug. Every other case, including a reflection error, reports
            // Release.
            if (!string.IsNullOrEmpty(infoVersion) && infoVersion.Contains("Debug", StringComparison.OrdinalIgnoreCase))
            {
                return "Debug";
            }
        }
        catch
        {
            // ignore and fallback
        }

        return "Release";
    }

    private static bool IsAdmin()
    {
        try
        {
            // Outside Windows the Windows identity types are not used, and the result is false.
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return false;
            }

            using var identity = WindowsIdentity.GetCurrent();
            var principal = new WindowsPrincipal(identity);
            // True only when the current Windows identity is in the built-in Administrators role;
            // any error reports false.
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }
        catch
        {
            return false;
        }
    }

    private static string GetDomainUser()
    {
        try
        {
            var domain = Environment.UserDomainName;
            var user = Environment.UserName;
            return !string.IsNullOrEmpty(domain) ? $"{domain}\\{user}" : user;
        }
        catch
        {
            return "(unknown)";
        }
    }

    private static string GetFqdn()
    {
        try
        {
            string host = Dns.GetHostName();
            // The DNS entry's HostName is the resolved name, which may be fully qualified. If
            // resolution fails, the plain machine name is reported instead.
            var entry = Dns.GetHostEntry(host);
            return entry.HostName;
        }
        catch
        {
            return Environment.MachineName;
        }
    }
}
