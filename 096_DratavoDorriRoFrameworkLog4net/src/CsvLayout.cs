/*
 * Formats each log4net logging event as one CSV line whose columns come from a comma-separated
 * field list set through Fields. Format walks the stored names in order, BuildValue turns each
 * into text from a built-in event attribute or an event property, and WriteQuoted wraps it in
 * double quotes.
 */
using log4net.Core;

using System;
using System.IO;

namespace Dratavo.DorriRo.Framework.Log4net {
    public sealed class CsvLayout : log4net.Layout.LayoutSkeleton {
        public string Fields {
            get => string.Join(",", _fields);
            // Empty entries are dropped, so "level,,message" gives two columns; names keep their
            // spaces here and are trimmed in Format.
            set => _fields = string.IsNullOrWhiteSpace(value)
                    ? Array.Empty<string>()
                    : value.Split([','], StringSplitOptions.RemoveEmptyEntries);
        }

        private string[] _fields = Array.Empty<string>();

        public CsvLayout() {
            // The "exception" field writes exception text, so the layout reports to log4net that
            // it handles exceptions itself.
            IgnoresException = false;
        }

        public override void ActivateOptions() {
        }

        public override void Format(TextWriter writer, LoggingEvent loggingEvent) {
            ArgumentNullException.ThrowIfNull(loggingEvent);

            var first = true;
            foreach (var raw in _fields) {
                if (!first)
                    writer.Write(',');
                first = false;

                var value = BuildValue(loggingEvent, raw.Trim());
                WriteQuoted(writer, value);
            }

            // With no fields set, each event writes only an empty line.
            writer.WriteLine();
        }

        private static string BuildValue(LoggingEvent e, string field) {
            // Names match case-insensitively, so "UtcDate" and "utcdate" give the same column.
            switch (field.ToLowerInvariant()) {
                case "utcdate":
                    return e.TimeStamp.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss,fff");
                case "date":
                    return e.TimeStamp.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss,fff");
                case "level":
                    return e.Level?.DisplayName ?? string.Empty;
                case "logger":
                    return e.LoggerName ?? string.Empty;
                case "thread":
                    return e.ThreadName ?? string.Empty;
                case "message":
                    return e.RenderedMessage ?? string.Empty;
                case "exception":
                    return e.ExceptionObject?.ToString() ?? string.Empty;
            }

            // Any other name is read as an event property; a missing one gives an empty quoted
            // column.
            var value = e.LookupProperty(field);
            if (value == null)
                return string.Empty;

            var renderer = e.Repository?.RendererMap;
            // With a repository, the value goes through its renderer map; otherwise through plain
            // ToString.
            return renderer == null ? value.ToString() ?? string.Empty : renderer.FindAndRender(value);
        }

        private static void WriteQuoted(TextWriter writer, string value) {
            writer.Write('"');
            if (!string.IsNullOrEmpty(value))
                writer.Write(value.Replace("\"", "\"\""));
            writer.Write('"');
        }
    }
}
