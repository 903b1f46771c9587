/*
 * Holds cached live-view values per device and topic and renders them as JSON text for replies.
 * DeviceCache maps device ids to Device, Device maps topic ids to TopicWindow, and TopicWindow is
 * a list of (t, v, err, ls) entries. Rendering runs top-down: a DeviceCache method writes the
 * "devLst" array, each device's GetTopics writes its "tLst" array, and each topic's GetWindow
 * writes its "vLst" array, with AppendValue writing one entry. Every method returns a "key":[...]
 * fragment rather than a full JSON object, so the caller must place it inside braces.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;
namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds
{
    /// <summary>
    /// Entries keep insertion order; GetWindow never sorts them and only compares the first and
    /// last t to tell which way they run.
    /// </summary>
    internal class TopicWindow : List<Tuple<int, object, object, Guid?>>
    {
        // Text written inside a JSON string has its backslashes and quotes escaped.
        internal static string Escape(string text) => text?.Replace("\\", "\\\\").Replace("\"", "\\\"");

        bool IsReverse()
        {
            // With fewer than two entries the order counts as ascending, so the search starts from
            // the last index.
            if (Count < 2) return false;
            var start = this[0].Item1;
            var end = this[Count - 1].Item1;
            return start > end;
        }

        public void Add(int t, object v, object err, Guid? ls)
        {
            Add(Tuple.Create(t, v, err, ls));
        }

        /// <summary>
        /// Get window for topic
        /// </summary>
        /// <param name="latest"></param>
        /// <returns></returns>
        public StringBuilder GetWindow(int latest)
        {
            var add = false;
            var sb = new StringBuilder();
            sb.Append("\"vLst\":[");

            // A latest of zero or less picks at most one entry. The walk starts at the end holding
            // the largest t, moves toward smaller t, and stops at the first entry whose t is not
            // above latest. For stored t values -3, -1, 1 and latest -2, it passes 1 and -1 and
            // writes the -3 entry. If every t exceeds latest, vLst stays empty.
            if (latest <= 0)
            {
                var previous = 0;
                var reverse = IsReverse();
                var start = reverse ? 0 : Count - 1;
                var direction = reverse ? 1 : -1;
                            
                for (var idx = start; reverse ? idx < Count : idx >= 0; idx += direction)
                {
                    var tup = this[idx];
                    var t = tup.Item1;
                    // previous starts at 0, which is never below latest here, and each skipped t
                    // was above latest, so this second test holds whenever the first does.
                    if (latest >= t && latest <= previous)
                    {
                        AppendValue(sb, tup);
                        break;
                    }

                    previous = t;
                }
            }
            else
                foreach (var tup in this)
                {
                    // Any positive latest writes every entry in stored order, separated by commas.
                    if (add)
                        // tack on a comma for separation
                        sb.Append(',');
                    AppendValue(sb, tup);
                    add = true;
                }

            // terminate with array marker
            sb.Append(']');
            return sb;

        }

        static StringBuilder AppendValue(StringBuilder sb, Tuple<int, object, object, Guid?> tup)
        {
            // Fields go in the order t, err, ls, v; v comes last because its format also closes
            // the entry's brace.
            sb.AppendFormat(CultureInfo.InvariantCulture, "{{\"t\":{0},", tup.Item1);
            if (tup.Item3 != null)
            {
                // String errors are quoted and escaped; other errors are written raw.
                if (tup.Item3 is string) sb.AppendFormat(CultureInfo.InvariantCulture, "\"err\":\"{0}\",", Escape((string)tup.Item3));
                else sb.AppendFormat(CultureInfo.InvariantCulture, "\"err\":{0},", tup.Item3);
            }

            // The Guid is written in its default hyphenated form.
            if (tup.Item4.HasValue)
                sb.AppendFormat(CultureInfo.InvariantCulture, "\"ls\":\"{0}\",", tup.Item4);
            // A null v becomes JSON null, and strings are escaped and quoted. Values that are
            // neither strings nor JsonElement are formatted with the invariant culture and quoted,
            // so 1.5 becomes "1.5".
            if (tup.Item2 == null)
                sb.AppendFormat(CultureInfo.InvariantCulture, "\"v\": null}}"); // stringify
            else if (tup.Item2 is string)
                sb.AppendFormat(CultureInfo.InvariantCulture, "\"v\":\"{0}\"}}", Escape(tup.Item2.ToString())); // stringify
            else if (tup.Item2 is JsonElement element)
            {
                // JsonElement.ToString gives raw JSON for arrays and objects. For strings, numbers
                // and other kinds it gives the plain value text, which is then quoted.
                switch (element.ValueKind)
                {
                    case JsonValueKind.Array:
                    case JsonValueKind.Object:
                        // Arrays and objects are written as raw JSON; other JSON kinds fall through
                        // to a quoted string.
                        sb.AppendFormat(CultureInfo.InvariantCulture, "\"v\":{0}}}", element); // append raw json
                        break;
                    default:
                        sb.AppendFormat(CultureInfo.InvariantCulture, "\"v\":\"{0}\" }}", Escape(element.ToString()));
                        break; // default to raw text
                }
            }
            else
                // object is not string or JSON
                sb.AppendFormat(CultureInfo.InvariantCulture, "\"v\":\"{0}\" }}", tup.Item2);
            return sb;
        }
    }

    internal class Device : Dictionary<int, TopicWindow>
    {
        public string dName;
        /// <summary>
        /// windowSize is only copied into the rendered wSiz field here; nothing in these classes
        /// trims a TopicWindow to it.
        /// </summary>
        public int windowSize;

        public Device(string dName, int windowSize)
        {
            this.dName = dName;
            this.windowSize = windowSize;
        }

        /// <summary>
        /// Search for topic in device
        /// </summary>
        /// <param name="topicId"></param>
        /// <returns></returns>

        public TopicWindow SearchTopic(int topicId) => this.GetValueOrDefault(topicId);

        /// <summary>
        /// Gets topics for device
        /// </summary>
        /// <param name="displayTopics"></param>
        /// <param name="latest"></param>
        /// <returns></returns>

        public StringBuilder GetTopics(IList<int> displayTopics, int latest)
        {
            var add = false;
            var sb = new StringBuilder();
            sb.AppendFormat(CultureInfo.InvariantCulture, "\"tLst\":[");

            // A null list renders every topic in dictionary order. A given list renders the
            // requested ids in its order, skipping ids the device lacks and repeating any id
            // listed twice.
            if (displayTopics != null)
            {
                foreach (var topicId in displayTopics)
                {
                    // search for topic in device
                    var topicWindow = SearchTopic(topicId);

                    if (topicWindow != null)
                    {
                        if (add)
                            // tack on a comma for separation
                            sb.Append(',');

                        sb.AppendFormat(CultureInfo.InvariantCulture, "{{ \"tId\":{0},{1} }}", topicId, topicWindow.GetWindow(latest));

                        add = true;
                    }
                }
            }
            else
            {
                foreach (var (key, value) in this)
                {
                    if (add)
                        // tack on a comma for separation
                        sb.Append(',');

                    sb.AppendFormat(CultureInfo.InvariantCulture, "{{ \"tId\":{0},{1} }}", key, value.GetWindow(latest));

                    add = true;
                }
            }

            // if no topics found setup error
            if (!add)
                sb.AppendFormat(CultureInfo.InvariantCulture, "{{\"tId\": {0}, \"vLst\": [ {{\"t\": 0, \"err\": {1} }} ] }}", 0, 11);

            // When no topic was written, the array holds a single placeholder entry with tId 0 and
            // err 11 instead of being empty.
            sb.Append(']');
            return sb;
        }
    }

    internal class DeviceCache : Dictionary<string, Device>
    {
        /// <summary>
        /// Requested device ids that are not in the cache are left out of the list.
        /// </summary>
        public StringBuilder GetFeedDevices(List<Tuple<string, List<int>>> getFeedDevices)
        {
            var sb = new StringBuilder();
            sb.AppendFormat(CultureInfo.InvariantCulture, "\"devLst\":[");

            var add = false;
            foreach (var tup in getFeedDevices)
            {
                var devId = tup.Item1;
                if (!ContainsKey(devId))
                    continue;

                if (add)
                {
                    // tack on a comma for separation
                    sb.Append(',');
                }
                var displayTopics = tup.Item2;

                // Passing latest 1 makes each listed topic render its whole window.
                sb.AppendFormat(CultureInfo.InvariantCulture, "{{ \"dId\":\"{0}\",\"dName\":\"{1}\",\"wSiz\":{2},{3} }}", TopicWindow.Escape(devId), TopicWindow.Escape(this[devId].dName), this[devId].windowSize, this[devId].GetTopics(displayTopics, 1));
                add = true;
            }

            // terminate with array marker
            sb.Append(']');
            return sb;
        }


        public StringBuilder GetDevices(IList<int> displayTopics, int latest)
        {
            var add = false;
            var sb = new StringBuilder();
            sb.AppendFormat(CultureInfo.InvariantCulture, "\"devLst\":[");

            // Devices appear in dictionary order, each rendered with the same displayTopics and
            // latest.
            foreach (var device in this)
            {
                if (add)
                    // tack on a comma for separation
                    sb.Append(',');

                sb.AppendFormat(CultureInfo.InvariantCulture, "{{ \"dId\":\"{0}\",\"dName\":\"{1}\",\"wSiz\":{2},{3} }}", TopicWindow.Escape(device.Key), TopicWindow.Escape(device.Value.dName), device.Value.windowSize, device.Value.GetTopics(displayTopics, latest));

                add = true;
            }

            // terminate with array marker
            sb.Append(']');
            return sb;
        }

        public StringBuilder GetDevice(string dId, IList<int> displayTopics, int latest)
        {
            var sb = new StringBuilder();

            Device device;

            // An unknown id yields an empty builder rather than an empty devLst array, so the
            // caller gets no fragment at all.
            if (ContainsKey(dId))
                device = this[dId];
            else
                return sb; // invalid device

            sb.AppendFormat(CultureInfo.InvariantCulture, "\"devLst\":[{{ \"dId\":\"{0}\",\"dName\":\"{1}\",\"wSiz\":{2},{3} }} ]", TopicWindow.Escape(dId), TopicWindow.Escape(device.dName), device.windowSize, device.GetTopics(displayTopics, latest).ToString());

            return sb;
        }
    }
}
