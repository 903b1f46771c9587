/*
 * Builds the list of schedule time zones from the zones installed on the host. Each zone gets a
 * resource-style key, its current UTC offset in minutes and a region code looked up in
 * TimeZoneData.TimeZoneIdMap, and the list is then ordered by offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Dratavo.DorriRo.Reports.Implementation.Resources;
using Dratavo.DorriRo.Service.Contracts.Reports;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;


namespace Dratavo.DorriRo.Reports.Implementation;

/// <inheritdoc cref="ITimeZoneService" />
internal class TimeZoneService : ITimeZoneService
{
    /// <inheritdoc />
    public IEnumerable<ReportScheduleTimezone> GetTimeZones()
    {

        List<ReportScheduleTimezone> timeZoneList = [];
        TimeZoneInfo[] timeZones = TimeZoneInfo.GetSystemTimeZones().ToArray();

        // The two-second timeout makes a pathological match throw RegexMatchTimeoutException
        // instead of hanging.
        var nonAlnumRegex = new Regex("[^a-zA-Z0-9]", RegexOptions.None, TimeSpan.FromSeconds(2));


        foreach (var timeZone in timeZones)
        {
            // Ids missing from the map leave regionCode at its default value.
            TimeZoneData.TimeZoneIdMap.TryGetValue(timeZone.Id, out var regionCode);

            // The offset is taken at the current moment, so during daylight saving it already
            // includes the shift. BaseUtcOffset stores this value, not TimeZoneInfo.BaseUtcOffset.
            var offset = timeZone.GetUtcOffset(System.DateTime.Now);

            // For id "Central Europe Standard Time" the key is
            // TimeZone__Options__CentralEuropeStandardTime, with _DLS appended while that zone is
            // observing daylight saving, so the key changes with the season.
            timeZoneList.Add(new ReportScheduleTimezone
            {
                Key = string.Concat("TimeZone__Options__", nonAlnumRegex.Replace(timeZone.Id, ""), (timeZone.IsDaylightSavingTime(System.DateTime.Now) ? "_DLS": "")),
                BaseUtcOffset = (int)offset.TotalMinutes,
                DaylightName = timeZone.DaylightName,
                StandardName = timeZone.StandardName,
                DisplayName = timeZone.DisplayName,
                Value = timeZone.Id,
                Id = timeZone.Id,
                RegionCode = regionCode,
                SupportsDaylightSavingTime = timeZone.SupportsDaylightSavingTime
            });
        }

        // List.Sort is unstable, so zones sharing an offset have no fixed relative order.
        timeZoneList.Sort((x, y) => x.BaseUtcOffset.CompareTo(y.BaseUtcOffset));

        return timeZoneList;
    }


}
