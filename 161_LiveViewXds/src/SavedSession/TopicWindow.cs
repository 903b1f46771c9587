/*
 * Keeps timestamped topic samples and renders them as a hand-built JSON fragment. Samples live in
 * a sorted dictionary keyed by time, and a parallel sorted list of the same keys is used for
 * binary search. Add replaces or inserts a sample. GetWindow picks either every sample or the one
 * at or before a given time, and AppendSampleToWindow writes each sample's fields with string
 * values escaped.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace LiveView.Xds.SavedSession;

internal class TopicWindow
{
    private readonly SortedDictionary<int, TopicSample> topics = new SortedDictionary<int, TopicSample>();
    /// <summary>
    /// Must hold exactly the keys of topics in ascending order, and Add keeps the two in step.
    /// </summary>
    private readonly List<int> ordered = new List<int>();

    public void Add(int t, object v, object err = null, Guid? ls = null)
    {
        TopicSample sample = new TopicSample(t, v, err, ls);
        if (topics.ContainsKey(t))
        {
            // Replacing an existing time leaves ordered untouched, so the list never holds
            // duplicates.
            topics[t] = sample;
        }
        else
        {
            topics[t] = sample;
            int idx = ordered.BinarySearch(t);
            // The complement of a missed search is the insertion point. For example, with ordered
            // [10, 30] and t = 20 the search gives ~1, so 20 goes in at index 1.
            idx = ~idx;
            ordered.Insert(idx, t);
        }
    }

    public StringBuilder GetWindow(int latest)
    {
        StringBuilder sb = new StringBuilder();
        // The result is a property fragment, not a full object, so the caller must supply the
        // surrounding braces.
        sb.Append("\"vLst\":[");
        bool flag = false;
        // Any positive value returns all samples, newest first, and the number itself does not
        // limit the window.
        if (latest > 0)
        {
            for (int i = ordered.Count - 1; i >= 0; i--)
            {
                if (flag)
                {
                    sb.Append(',');
                }
                AppendSampleToWindow(sb, topics[ordered[i]]);
                flag = true;
            }
        }
        else
        {
            int num = ordered.BinarySearch(latest);
            if (num >= 0)
            {
                AppendSampleToWindow(sb, topics[ordered[num]]);
            }
            else
            {
                // Picks the latest sample before latest. For example, keys [-30, -10, 5] with
                // latest -20 give ~1, then index 0, which is -30. A time below every key gives -1
                // and an empty list.
                num = ~num - 1;
                if (num >= 0 && num < ordered.Count)
                {
                    AppendSampleToWindow(sb, topics[ordered[num]]);
                }
            }
        }
        sb.Append(']');
        return sb;
    }

    private static void AppendSampleToWindow(StringBuilder sb, TopicSample sample)
    {
        sb.AppendFormat(CultureInfo.InvariantCulture, "{{\"t\":{0},", sample.T);
        if (sample.Err != null)
        {
            string text = sample.Err as string;
            if (text != null)
            {
                sb.Append(CultureInfo.InvariantCulture, $"\"err\":\"{EncodeJsonString(text)}\",");
            }
            else
            {
                // Errors that are not strings are written unquoted, using their invariant-culture
                // formatting.
                sb.AppendFormat(CultureInfo.InvariantCulture, "\"err\":{0},", sample.Err);
            }
        }
        if (sample.Ls.HasValue)
        {
            sb.AppendFormat(CultureInfo.InvariantCulture, "\"ls\":\"{0}\",", sample.Ls);
        }
        if (sample.V == null)
        {
            sb.Append("\"v\":null}");
            return;
        }
        string text2 = sample.V as string;
        if (text2 != null)
        {
            string text3 = EncodeJsonString(text2);
            sb.Append(CultureInfo.InvariantCulture, $"\"v\":\"{text3}\"}}");
        }
        else if (sample.V is JsonElement jsonElement && jsonElement.ValueKind == JsonValueKind.Array)
        {
            // JSON arrays are inserted as their raw JSON text.
            sb.Append(CultureInfo.InvariantCulture, $"\"v\":{jsonElement}}}");
        }
        else
        {
            // Any other value, numbers included, becomes a quoted string, so 42 is written as
            // "42".
            string text4 = string.Format(CultureInfo.InvariantCulture, "{0}", sample.V);
            sb.Append(CultureInfo.InvariantCulture, $"\"v\":\"{EncodeJsonString(text4)}\"}}");
        }
    }

    private static string EncodeJsonString(string value)
    {
        // Relaxed escaping still escapes quotes, backslashes and control characters, but it leaves
        // HTML-sensitive and non-ASCII characters as they are.
        return JsonEncodedText.Encode(value, JavaScriptEncoder.UnsafeRelaxedJsonEscaping).ToString();
    }
}
