/*
 * Decides whether a user may view or share a report and turns an XML per-device app usage report
 * into one named CSV payload. Both permission methods first run the same general check through the
 * access control service, then pick feature checks by profile type and, for viewing, by baseline
 * id. For CSV output, FormatCustomCsvs builds a localized file name, converts the XML with
 * ConvertXmlToCsv and wraps the result with FormatCsvPayload, using Localize for culture-specific
 * text and EscapeCsv for quoting. The access control service, set once in the constructor, is the
 * only state, and the CSV helpers are static and never use it. Two settings operations throw
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using Dratavo.DorriRo.Framework.Security.Models.AccessControl;
using Dratavo.DorriRo.Framework.Security.UserAccessControl;
using Dratavo.DorriRo.Service.Contracts.Insight;
using Dratavo.DorriRo.Service.Contracts.Reports;
using Dratavo.DorriRo.Reports.Implementation.Properties;
using Dratavo.DorriRo.Reports.Utils;

namespace Dratavo.DorriRo.Reports.Implementation.Utils
{
  /// <summary>
  /// Implementation for the IReportsUtils interface.
  /// </summary>
  internal class ReportsUtils : IReportsUtils
  {
    /// <summary>
    /// Used only by the two permission methods.
    /// </summary>
    private IAccessControlService AccessControlService { get; }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="accessControlService">
    /// An access control service instance for checking user permissions.
    /// </param>
    public ReportsUtils(IAccessControlService accessControlService)
    {
      AccessControlService = accessControlService;
    }

    /// <inheritdoc/>
    public async Task<bool> HasPermissionsForReport(
      Guid userId,
      int? profileId,
      ProfileType? profileType,
      string baselineId)
    {
      // Every view check starts with "AccessOI"; without it false is returned before any pool,
      // lockdown or profile check runs.
      if (!await AccessControlService.IsUserAllowed(
        userId,
        new[] { "AccessOI" }))
      {
        return false;
      }

      // The caller must pass a profile type and, for the checks below, a profile id: Value on a
      // null nullable throws InvalidOperationException.
      if (profileType.Value == ProfileType.Pool)
      {
        // Id -1 together with "AccessPools" grants access. Otherwise the pool feature check runs
        // with the given id. For example, id 7 short-circuits the first clause and only the
        // feature check decides.
        return (profileId == -1
          && await AccessControlService.IsUserAllowed(userId, new[] { "AccessPools" }))
          || await AccessControlService.IsUserAllowedFeature(
            userId,
            ResourceType.Pool,
            profileId.Value,
            new[] { "PoolFullAccess", "PoolViewAccess" });
      }

      if (profileType.Value == ProfileType.Lockdown)
      {
        // View access and full access are checked in two calls, and the second call runs only when
        // the first returns false.
        return await AccessControlService.IsUserAllowedFeature(
          userId,
          ResourceType.Lockdown,
          profileId.Value,
          new[] { "LockdownProfileViewAccess" }) ||
          await AccessControlService.IsUserAllowedFeature(
            userId,
            ResourceType.Lockdown,
            profileId.Value,
            new[] { "LockdownProfileFullAccess" });
      }

      // ProfileFullAccess is always in the list, and the switch adds the dashboard feature or
      // features tied to the baseline.
      var features = new List<string> { "ProfileFullAccess" };
      // Matching is exact and case-sensitive, and each "_w" id maps like its plain form. For
      // example, "wifi_w" gives ProfileFullAccess plus ProfileViewWifiDashboard.
      switch (baselineId)
      {
        case "batstats":
        case "batstats_w":
        case "device-batteryUsage":
        case "device-batteryUsage_w":
          features.Add("ProfileViewBatteryStatusDashboard");
          break;
        case "appusage":
        case "appusage_w":
          features.Add("ProfileViewAppUsageDashboard");
          break;
        case "appdeployments":
        case "appdeployments_w":
          features.Add("ProfileViewAppEventDashboard");
          break;
        case "device-dataUsage":
        case "datausage":
        case "datausage_w":
        case "device-dataUsage_w":
          features.Add("ProfileViewDataUsageDashboard");
          break;
        case "device-signal-strength":
        case "device-signal-strength_w":
        case "location_signalstrength":
        case "location_signalstrength_w":
          features.Add("ProfileViewSignalStrengthDashboard");
          break;
        case "device-wifi":
        case "device-wifi_w":
        case "wifi":
        case "wifi_w":
          features.Add("ProfileViewWifiDashboard");
          break;
        case "web-as-info":
        case "webapp":
        case "webappusage":
        case "device-webappUsage":
          features.Add("ProfileViewWebAppUsageDashboard");
          break;
        case "device":
        case "device_w":
        case "smartbattery":
        case "sb-spotlight":
          features.Add("ProfileViewAccess");
          break;
        case "as-info":
        case "as-info_w":
        case "app":
        case "app_w":
        case "device-appUsage":
          // App-level baselines add both the app event and the app usage dashboard features.
          features.AddRange(new[]
          {
                        "ProfileViewAppEventDashboard",
                        "ProfileViewAppUsageDashboard",
                    });
          break;
        // A null or unknown baseline id lands here and leaves only ProfileFullAccess in the list.
        default:
          break;
      }

      return await AccessControlService.IsUserAllowedFeature(
        userId,
        ResourceType.Profile,
        profileId.Value,
        features);
    }

    /// <inheritdoc/>
    public async Task<bool> HasPermissionsForShareReport(
      Guid userId,
      int? profileId,
      ProfileType? profileType)
    {
      // Sharing uses the same "AccessOI" gate as viewing.
      if (!await AccessControlService.IsUserAllowed(
        userId,
        new[] { "AccessOI" }))
      {
        return false;
      }

      if (profileType.Value == ProfileType.Pool)
      {
        // Sharing asks for more than viewing: pool id -1 needs a system admin, and other pools
        // need PoolFullAccess, so view access alone is not enough.
        return profileId == -1
          ? await AccessControlService.IsUserSystemAdmin(userId)
          : await AccessControlService.IsUserAllowedFeature(
            userId,
            ResourceType.Pool,
            profileId.Value,
            new[] { "PoolFullAccess" });
      }

      // Lockdown profiles need LockdownProfileFullAccess, and every other type is checked as a
      // plain profile with ProfileFullAccess.
      return profileType is ProfileType.Lockdown
        ? await AccessControlService.IsUserAllowedFeature(
          userId,
          ResourceType.Lockdown,
          profileId.Value,
          new[] { "LockdownProfileFullAccess" })
        : await AccessControlService.IsUserAllowedFeature(
          userId,
          ResourceType.Profile,
          profileId.Value,
          new[] { "ProfileFullAccess" });
    }

    /// <summary>
    /// Formats the provided custom CSV payload with an embedded CSV filename prefix.
    /// </summary>
    /// <param name="report">The report definition.</param>
    /// <param name="scheduleDefinition">The schedule definition.</param>
    /// <param name="customCsvData">Raw report payload (XML or other internal representation).</param>
    /// <returns>A single CSV payload in format "filename={name}.csv;{csv payload}".</returns>
    public string[] FormatCustomCsvs(
      Report report,
      ReportScheduleDefinition scheduleDefinition,
      string customCsvData)
    {
      ArgumentNullException.ThrowIfNull(report);
      ArgumentNullException.ThrowIfNull(scheduleDefinition);

      // A null language falls back to en-US, and a name CultureInfo does not know throws
      // CultureNotFoundException. The culture drives the file name label and the CSV headers.
      var language = new CultureInfo(scheduleDefinition.language ?? "en-US");

      // The name is built before the payload is checked, so even empty output carries a file name.
      var baseFileName = BuildBaseFileName(report, language);

      if (string.IsNullOrWhiteSpace(customCsvData))
      {
        // Empty input gives only the prefix, for example "filename=L.csv;" with no body.
        return new[] { FormatCsvPayload(baseFileName, string.Empty) };
      }

      // ConvertXmlToCsv returns null for malformed XML or an unexpected layout, and that null is
      // treated like an empty payload.
      var csvPayload = ConvertXmlToCsv(customCsvData, language);
      if (string.IsNullOrWhiteSpace(csvPayload))
      {
        return new[] { FormatCsvPayload(baseFileName, string.Empty) };
      }

      // The result is always a one-element array.
      return new[] { FormatCsvPayload(baseFileName, csvPayload) };
    }

    /// <summary>
    /// Formats a CSV payload with a filename prefix.
    /// </summary>
    /// <param name="fileName">The CSV filename (without .csv extension).</param>
    /// <param name="csvPayload">The CSV data payload.</param>
    /// <returns>A formatted CSV string with filename prefix.</returns>
    private static string FormatCsvPayload(string fileName, string csvPayload)
    {
      // Output is "filename=" + name + ".csv;" + payload. For example, name "A_B" with payload "h"
      // gives "filename=A_B.csv;h".
      var sb = new StringBuilder();
      sb.Append("filename=").Append(fileName).Append(".csv;");
      if (!string.IsNullOrEmpty(csvPayload))
      {
        sb.Append(csvPayload);
      }
      return sb.ToString();
    }

    /// <summary>
    /// Converts report XML payload (Apps + Devices blocks) to a CSV string.
    /// Produces one row per device with DeviceName, McDeviceId, DevicePath followed by seven columns per app
    /// (TimeInForeground, TimesOpened, DataUsage, CellularUsage, WiFiUsage, EthernetUsage, RoamingUsage).
    /// Missing values are emitted as 0.
    /// Returns null if XML is not a device usage report or invalid.
    /// </summary>
    private static string ConvertXmlToCsv(string customCsvData, CultureInfo language)
    {
      try
      {
        using var xmlStringReader = new StringReader(customCsvData);
        // With DTDs prohibited and no resolver, a document with a DOCTYPE raises XmlException,
        // which is caught below and turned into null.
        var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
        using var reader = XmlReader.Create(xmlStringReader, settings);

        var doc = XDocument.Load(reader, LoadOptions.PreserveWhitespace);
        // The root is matched by local name, ignoring case. The child lookups below use exact,
        // case-sensitive names with no namespace.
        if (doc.Root?.Name.LocalName.Equals("Report", StringComparison.OrdinalIgnoreCase) != true)
        {
          return null;
        }

        var appsElement = doc.Root.Element("Apps");
        var devicesElement = doc.Root.Element("Devices");

        if (appsElement == null || devicesElement == null)
        {
          return null;
        }

        // Columns follow the top-level Apps list in document order. Blank names are dropped, and a
        // name listed twice gets two column groups.
        var appNames = appsElement.Elements("App")
          .Select(app => app.Element("AppName")?.Value ?? string.Empty)
          .Where(name => !string.IsNullOrWhiteSpace(name))
          .ToList();

        var csvBuilder = new StringBuilder();

        // Header: Device info + seven columns per app.
        string[] appColumnFormats = new[]
        {
          Localize("time_in_foreground_col", language),
          Localize("times_opened_col", language),
          Localize("data_usage_col", language),
          Localize("cellular_usage_col", language),
          Localize("wifi_usage_col", language),
          Localize("ethernet_usage_col", language),
          Localize("roaming_usage_col", language)
        };

        var headers = new List<string>
                {
                    Localize("devicename_col", language),
                    Localize("mcdeviceid_col", language),
                    Localize("devicepath_col", language)
                };

        // Each header text is used as a composite format with the app name as {0}. If a key has no
        // resource, Localize returns the key, which has no placeholder, so each app repeats the
        // same header text.
        headers.AddRange(appNames.SelectMany(appName =>
          appColumnFormats.Select(format => string.Format(CultureInfo.InvariantCulture, format, appName))
        ));

        // Every header cell is quoted by EscapeCsv.
        csvBuilder.AppendLine(string.Join(",", headers.Select(EscapeCsv)));

        // Data rows
        foreach (var deviceElement in devicesElement.Elements("Device"))
        {
          var deviceName = deviceElement.Element("DeviceName")?.Value ?? string.Empty;
          var mcDeviceId = deviceElement.Element("McDeviceId")?.Value ?? string.Empty;
          var devicePath = deviceElement.Element("DevicePath")?.Value ?? string.Empty;

          // A device's apps are keyed by name, ignoring case, and the first of any duplicates
          // wins. A device with no Apps element gets an empty dictionary, so all its app columns
          // become zero.
          var appsForDevice = deviceElement.Element("Apps")
            ?.Elements("App")
            .GroupBy(app => app.Element("AppName")?.Value ?? string.Empty, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(group => group.Key, group => group.First(), StringComparer.OrdinalIgnoreCase)
            ?? new Dictionary<string, XElement>(StringComparer.OrdinalIgnoreCase);

          // The three identity cells are quoted, and a missing element becomes "".
          var row = new List<string>
          {
            EscapeCsv(deviceName),
            EscapeCsv(mcDeviceId),
            EscapeCsv(devicePath)
          };

          foreach (var appName in appNames)
          {
            // Lookup ignores case, so "maps" under a device fills the "Maps" columns. Metric cells
            // take the raw element text, or "0" when an element is absent.
            if (appsForDevice.TryGetValue(appName, out var appElement))
            {
              row.Add(appElement.Element("TimeInForeground")?.Value ?? "0");
              row.Add(appElement.Element("TimesOpened")?.Value ?? "0");
              row.Add(appElement.Element("DataUsage")?.Value ?? "0");
              row.Add(appElement.Element("CellularUsage")?.Value ?? "0");
              row.Add(appElement.Element("WiFiUsage")?.Value ?? "0");
              row.Add(appElement.Element("EthernetUsage")?.Value ?? "0");
              row.Add(appElement.Element("RoamingUsage")?.Value ?? "0");
            }
            else
            {
              // An app the device lacks still gets seven zeros, so each row keeps as many cells as
              // the header.
              row.Add("0"); // TimeInForeground
              row.Add("0"); // TimesOpened
              row.Add("0"); // DataUsage
              row.Add("0"); // CellularUsage
              row.Add("0"); // WiFiUsage
              row.Add("0"); // EthernetUsage
              row.Add("0"); // RoamingUsage
            }
          }

          // AppendLine ends each row with Environment.NewLine.
          csvBuilder.AppendLine(string.Join(",", row));
        }

        return csvBuilder.ToString();
      }
      catch (XmlException)
      {
        // Only XmlException is caught, and any other exception reaches the caller.
        return null;
      }
    }

    /// <summary>
    /// Gets the base CSV filename for a given report.
    /// </summary>
    private static string BuildBaseFileName(
      Report report,
      CultureInfo language)
    {
      // The localized label always comes first, and the optional parts are joined after it with
      // underscores.
      var parts = new List<string>
        {
            Localize("app_usage_per_device_report", language)
        };

      if (!string.IsNullOrWhiteSpace(report.ProfileName))
      {
        parts.Add(report.ProfileName);
      }

      // Dates are added as raw strings when present. For example, label L, profile Lab, start S
      // and end E give "L_Lab_S_E", and with none of the optional parts the name is just "L".
      if (!string.IsNullOrWhiteSpace(report.Definition?.DataRequest?.Date?.StartDate))
      {
        parts.Add(report.Definition.DataRequest.Date.StartDate);
      }

      if (!string.IsNullOrWhiteSpace(report.Definition?.DataRequest?.Date?.EndDate))
      {
        parts.Add(report.Definition.DataRequest.Date.EndDate);
      }

      return string.Join("_", parts);
    }

    /// <inheritdoc/>
    /// <remarks>The profiles' custom-report settings are stored nowhere in this tree.</remarks>
    public Task UpdateCustomReportSetting(string name, int profileId, string baselineId, bool isPinnedToDashboard)
      => throw new NotSupportedException("Custom report settings are not stored by this build.");

    /// <inheritdoc/>
    /// <remarks>The profiles' custom-report settings are stored nowhere in this tree.</remarks>
    public void AddDashboardsToCustomReport(int profileId, ProfileType profileTypeId, string name, OIReportDefinition definition)
      => throw new NotSupportedException("Custom report settings are not stored by this build.");

    /// <summary>
    /// Escapes a value for CSV output.
    /// </summary>
    private static string EscapeCsv(string value)
    {
      // A null value becomes an empty quoted cell, "".
      var safe = value ?? string.Empty;
      // Inner quotes are doubled and the whole value is wrapped in quotes. For example, a"b
      // becomes "a""b".
      return "\"" + safe.Replace("\"", "\"\"") + "\"";
    }

    /// <summary>
    /// Gets the localized resource string for the key, or the key itself when none is found.
    /// </summary>
    private static string Localize(string key, CultureInfo language)
    {
      // ResourceManager looks the key up for the given culture and may fall back to parent
      // cultures. When no string is found at all, the key itself is returned.
      return Properties.Resources.ResourceManager.GetString(key, language) ?? key;
    }
  }
}
