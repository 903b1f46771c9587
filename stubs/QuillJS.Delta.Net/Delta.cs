// Stands in for QuillJS.Delta.Net (not served): reads a Quill delta ({"ops":[...]}) as the e-mail
// service (056) calls it, and composes its HTML: one paragraph (or header) per line, with the bold,
// italic, underline, strike, colour and link formats of the text and the images it inserts.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Text.Json;

namespace QuillJS.Delta.Net
{
    public sealed class Delta
    {
        private readonly List<JsonElement> _ops;

        private Delta(List<JsonElement> ops)
        {
            _ops = ops;
        }

        /// <summary>
        /// Reads the text as a Quill delta; gives null when it is not one.
        /// </summary>
        public static Delta Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text) || !text.TrimStart().StartsWith('{'))
            {
                return null;
            }

            try
            {
                using var document = JsonDocument.Parse(text);
                if (document.RootElement.ValueKind != JsonValueKind.Object || !document.RootElement.TryGetProperty("ops", out var ops) || ops.ValueKind != JsonValueKind.Array)
                {
                    return null;
                }

                var list = new List<JsonElement>();
                foreach (var op in ops.EnumerateArray())
                {
                    list.Add(op.Clone());
                }

                return new Delta(list);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        /// <summary>
        /// Composes the HTML of the delta.
        /// </summary>
        public string ComposeHtml()
        {
            var html = new StringBuilder();
            var line = new StringBuilder();
            foreach (var op in _ops)
            {
                if (!op.TryGetProperty("insert", out var insert))
                {
                    continue;
                }

                op.TryGetProperty("attributes", out var attributes);
                if (insert.ValueKind == JsonValueKind.Object)
                {
                    if (insert.TryGetProperty("image", out var image))
                    {
                        line.Append("<img src=\"").Append(WebUtility.HtmlEncode(image.GetString())).Append("\">");
                    }

                    continue;
                }

                var parts = (insert.GetString() ?? string.Empty).Split('\n');
                for (var i = 0; i < parts.Length; i++)
                {
                    if (i > 0)
                    {
                        // A line ends: its block format is on the newline that ends it.
                        var header = attributes.ValueKind == JsonValueKind.Object && attributes.TryGetProperty("header", out var h) ? "h" + h.GetInt32() : "p";
                        html.Append('<').Append(header).Append('>').Append(line).Append("</").Append(header).Append('>');
                        line.Clear();
                    }

                    if (parts[i].Length > 0)
                    {
                        line.Append(Format(WebUtility.HtmlEncode(parts[i]), attributes));
                    }
                }
            }

            if (line.Length > 0)
            {
                html.Append("<p>").Append(line).Append("</p>");
            }

            return html.ToString();
        }

        private static string Format(string text, JsonElement attributes)
        {
            if (attributes.ValueKind != JsonValueKind.Object)
            {
                return text;
            }

            foreach (var (name, tag) in new[] { ("bold", "strong"), ("italic", "em"), ("underline", "u"), ("strike", "s") })
            {
                if (attributes.TryGetProperty(name, out var on) && on.ValueKind == JsonValueKind.True)
                {
                    text = $"<{tag}>{text}</{tag}>";
                }
            }

            if (attributes.TryGetProperty("color", out var color))
            {
                text = $"<span style=\"color:{WebUtility.HtmlEncode(color.GetString())}\">{text}</span>";
            }

            if (attributes.TryGetProperty("link", out var link))
            {
                text = $"<a href=\"{WebUtility.HtmlEncode(link.GetString())}\">{text}</a>";
            }

            return text;
        }
    }

    public static class DeltaExtensions
    {
        /// <summary>
        /// Reads the text as a Quill delta; gives null when it is not one.
        /// </summary>
        public static Delta ToDeltaFormat(this string text) => Delta.Parse(text);
    }
}
