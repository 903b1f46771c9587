/*
 * Holds saved devices in memory and renders them as JSON fragments. A DeviceCache maps device ids
 * to Device objects, and each Device maps topic ids to TopicWindow objects. Every DeviceCache
 * method builds a "devLst" array and calls Device.GetTopics for each device, which builds a nested
 * "tLst" array and splices in each TopicWindow's GetWindow output. The fragments are bare
 * key/value pairs without enclosing braces, so callers must embed them in an object. The topic
 * filter and the latest value pass down unchanged, except that GetFeedDevices always passes 1.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System;

namespace LiveView.Xds.SavedSession
{
    /// <summary>
    /// In memory saved devices
    /// </summary>
    class Device: Dictionary<int, TopicWindow>
    {
        /// <summary>
        /// Written as dName; DeviceCache escapes it, not this class.
        /// </summary>
        public readonly string DName;
        /// <summary>
        /// Written as wSiz for the device.
        /// </summary>
        public readonly int WindowSize;

        public Device(string dName, int windowSize)
        {
            DName = dName;
            WindowSize = windowSize;
        }

        /// <summary>
        /// Builds "tLst":[...] with one {tId, window} object per topic. With a null filter every
        /// topic is listed in dictionary order. Otherwise only listed ids present in this device
        /// appear, in the order given, and a repeated id appears twice. Example: topics {1,2} with
        /// filter [2,5] yields a single entry for 2.
        /// </summary>
        public StringBuilder GetTopics(IList<int> displayTopics, int latest)
        {
            // Also records whether anything was written, which the empty-array check below relies
            // on.
            bool addComma = false;
            StringBuilder json = new StringBuilder();
            json.AppendFormat(CultureInfo.InvariantCulture, @"""tLst"":[");
            if (displayTopics != null)
            {
                foreach (var t in displayTopics)
                {
                    var tw = GetTopic(t);
                    if (tw != null)
                    {
                        if (addComma)
                        {
                            json.Append(',');
                        }
                        // The GetWindow text follows a comma inside the object, so it has to be
                        // one or more "key":value members.
                        json.AppendFormat(CultureInfo.InvariantCulture, @"{{ ""tId"":{0},{1} }}", t, tw.GetWindow(latest));
                        addComma = true;
                    }
                }
            }
            else
            {
                foreach (var topic in this)
                {
                    if (addComma)
                    {
                        json.Append(',');
                    }
                    json.AppendFormat(CultureInfo.InvariantCulture, @"{{ ""tId"":{0},{1} }}", topic.Key, topic.Value.GetWindow(latest));
                    addComma = true;
                }
            }
            // An empty device, or a filter that matched nothing, would leave the array empty.
            // Instead one placeholder topic with tId 0 is written, holding a single sample with t
            // 0 and err 0x0B.
            if (!addComma)
            {
                json.AppendFormat(CultureInfo.InvariantCulture, @"{{""tId"": {0}, ""vLst"": [ {{""t"": 0, ""err"": {1} }} ] }}", 0, 0x0B);
            }
            json.Append(']');
            return json;
        }

        /// <summary>
        /// Returns null for an id the device lacks, and the filtered loop skips those.
        /// </summary>
        private TopicWindow GetTopic(int key) => this.GetValueOrDefault(key);
    }

    /// <summary>
    /// Devices keyed by device id; each method returns a fragment for the caller to place inside a
    /// JSON object.
    /// </summary>
    internal sealed class DeviceCache : Dictionary<string, Device>
    {
        // Ids and names are written inside JSON strings, so backslashes and quotes are escaped.
        private static string Escape(string text) => text?.Replace("\\", "\\\\").Replace("\"", "\\\"");

        /// <summary>
        /// Each tuple pairs a device id with its own topic filter, where null means all topics. Ids
        /// not in the cache are skipped, and a comma is written only after a device has been
        /// emitted, so skipped ids leave no stray commas.
        /// </summary>
        public StringBuilder GetFeedDevices(List<Tuple<string, List<int>>> getFeedDevices)
        {
            bool addComma = false;
            StringBuilder json = new();
            json.AppendFormat(CultureInfo.InvariantCulture, @"""devLst"":[");
            foreach (var device in getFeedDevices)
            {
                if (!ContainsKey(device.Item1))
                    continue;
                if (addComma)
                {
                    json.Append(',');
                }
                string dId = device.Item1;
                string dName = this[dId].DName;
                var displayTopics = device.Item2;
                // Looks up the same device three times; it exists because of the ContainsKey check
                // above.
                json.AppendFormat(CultureInfo.InvariantCulture, @"{{ ""dId"":""{0}"",""dName"":""{1}"",""wSiz"":{2},{3} }}", Escape(dId), Escape(dName), this[dId].WindowSize, this[dId].GetTopics(displayTopics, 1));
                addComma = true;
            }
            json.Append(']');
            return json;
        }

        /// <summary>
        /// Lists every cached device, applying one filter and one latest value to all of them.
        /// </summary>
        public StringBuilder GetDevices(IList<int> displayTopics, int latest)
        {
            bool addComma = false;
            StringBuilder json = new StringBuilder();
            json.AppendFormat(CultureInfo.InvariantCulture, @"""devLst"":[");
            foreach (var device in this)
            {
                if (addComma)
                {
                    json.Append(',');
                }
                json.AppendFormat(CultureInfo.InvariantCulture, @"{{ ""dId"":""{0}"",""dName"":""{1}"",""wSiz"":{2},{3} }}", Escape(device.Key), Escape(device.Value.DName), device.Value.WindowSize, device.Value.GetTopics(displayTopics, latest));
                addComma = true;
            }
            json.Append(']');
            return json;
        }

        /// <summary>
        /// An unknown id returns an empty builder rather than an empty "devLst", so callers can
        /// tell from Length zero.
        /// </summary>
        public StringBuilder GetDevice(string dId, IList<int> displayTopics, int latest)
        {
            StringBuilder json = new StringBuilder();
            Device device;
            if (ContainsKey(dId))
                device = this[dId];
            else
                return json;
            json.AppendFormat(CultureInfo.InvariantCulture, @"""devLst"":[{{ ""dId"":""{0}"",""dName"":""{1}"",""wSiz"":{2},{3} }} ]", Escape(dId), Escape(device.DName), device.WindowSize, device.GetTopics(displayTopics, latest).ToString());
            return json;
        }
    }

    sealed class TopicSample
    {
        /// <summary>
        /// Time
        /// </summary>
        public int T { get;  }

        /// <summary>
        /// Value
        /// </summary>
        public object V { get; }

        /// <summary>
        /// Err
        /// </summary>
        public object Err { get;  }

        public Guid? Ls { get;  }

        public TopicSample(int t, object v, object err, Guid? ls)
        {
            T = t;
            V = v;
            Err = err;  
            Ls = ls;
        }
    }
}
