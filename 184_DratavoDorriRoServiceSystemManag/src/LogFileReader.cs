/*
 * Reads the log file behind a file appender as CSV records, puts the last written record first,
 * narrows the records by optional key:value filters and returns at most maxEntries of them. The
 * whole file is parsed into a list while the stream is open, so the file is closed before any
 * filtering. Each filter is added as a further lazy Where clause, so the filtering and the Take
 * run only when the caller enumerates the result.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.IO;
using System.Linq;
using CsvHelper;
using log4net;
using log4net.Appender;
using log4net.Core;
using Dratavo.DorriRo.Framework.Core;
using LogExtensions = Dratavo.DorriRo.Framework.Core.LogExtensions;

namespace Dratavo.DorriRo.Service.SystemManagement.RestApi
{
    /// <summary>
    /// A <see cref="ILogReader"/> that reads <see cref="FileAppender"/>s.
    /// </summary>
    public class LogFileReader : ILogReader
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(LogFileReader));

        /// <inheritdoc />
        public IEnumerable<object> GetLogEntries(FileAppender fileAppender, int maxEntries, string filter)
        {
            if (fileAppender is null)
            {
                throw new ArgumentNullException(nameof(fileAppender));
            }

            if (fileAppender.Layout.ContentType == "text/xml")
            {
                throw new ArgumentException("XML file entries cannot be retrieved", nameof(fileAppender));
            }

            var logFile = new FileInfo(fileAppender.File);
            IEnumerable<object> logs;
            // FileShare.ReadWrite lets the file be opened while the appender still holds it open
            // for writing.
            using (var stream = logFile.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var textReader = new StreamReader(stream))
            using (var reader = new CsvReader(textReader, CultureInfo.InvariantCulture, false))
            {
                // ToList forces every record to be read before the readers are disposed. Reverse
                // makes the last line in the file come first.
                logs = reader.GetRecords<dynamic>().Reverse().ToList();
            }

            filter = filter ?? string.Empty;
            var filterEntries = filter.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var filterEntry in filterEntries)
            {
                // For example, "a:b:c" gives three parts and is ignored. "a::b" gives "a" and "b"
                // once the empty entry is removed, so it filters like "a:b".
                var filterEntrySplit = filterEntry.Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries); // we only want key-value pairs
                if (filterEntrySplit.Length == 2)
                {
                    // Once any filter applies, only ExpandoObject records survive. Each pass adds
                    // an AND condition, so "Level:ERROR,Thread:5" keeps records matching both.
                    logs = logs.OfType<ExpandoObject>()
                        .Where(
                            log =>
                            {
                                // matched starts as true, so a record missing the key is kept
                                // rather than dropped.
                                var matched = true;
                                try
                                {
                                    matched = ((IDictionary<string, object>)log)[filterEntrySplit[0]].ToString() ==
                                              filterEntrySplit[1];
                                }
                                catch (Exception ex) when (ex is InvalidOperationException || ex is KeyNotFoundException)
                                {
                                    _log.Error("Could not find property, or failed to match values in a bad way for filter: " + filterEntry, ex);
                                }

                                return matched;
                            });
                }
            }

            // A maxEntries of zero or less yields an empty sequence.
            var filteredLogs = logs.Take(maxEntries);

            _log.TraceEnd();

            return filteredLogs;
        }
    }
}
