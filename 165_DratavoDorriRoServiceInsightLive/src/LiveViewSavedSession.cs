/*
 * Holds one saved live-view session: a JSON description of devices, their topics and per-topic
 * values is parsed into a DeviceCache in the constructor and again on each later AddSession call,
 * and the cache is then queried to build JSON feed responses. The constructor seeds the
 * display-topic list with 0 and 30 before parsing, and AddSession appends the numeric dispTopic
 * entries to it. GetDevice and GetDevicesDispTimeSlice read that list as their display filter.
 * Every response passes through HeaderAndJson, which wraps a fragment produced by the cache in a
 * fixed saved-feed header carrying the session ID. GetDeviceFeed parses a separate request naming
 * which topics of which devices are flagged as feed and asks the cache for just those.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;
using log4net;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds
{
    public class LiveViewSavedSession
    {
        /// <summary>
        /// Parsed devices keyed by device ID string; filled by AddSession and read by the three
        /// query methods.
        /// </summary>
        private readonly DeviceCache m_deviceCache;
        /// <summary>
        /// Topic IDs used as the display filter. It starts as 0 and 30, and AddSession appends
        /// without removing duplicates, so the sample JSON shown in AddSession leaves 0, 30, 0, 30.
        /// </summary>
        private readonly List<int> m_dispTopics;
        private readonly ILog m_logger;

        public int SavedSessionId { get; }

        /// <summary>
        /// Parsing runs inside the constructor and the count or -1 returned by AddSession is
        /// discarded, so text that isn't valid JSON only logs an error and leaves the cache empty.
        /// </summary>
        public LiveViewSavedSession(int savedSessionId, string deviceJson, ILog logger)
        {
            m_logger = logger;
            SavedSessionId = savedSessionId;
            m_deviceCache = new DeviceCache();
            m_dispTopics = new List<int> { 0, 30 };
            AddSession(deviceJson);
        }

        /// <summary>
        /// Returns the number of devices added to the cache, or -1 if the text isn't valid JSON.
        /// Each device is built fully before it goes into the cache, so a device that fails midway
        /// adds nothing and the loop moves on to the next one.
        /// </summary>
        public int AddSession(string deviceJson)
        {
            // This expected Json string looks like below:
            // { 
            //   "dispTopic": [0, 30],
            //   "devLst": [ 
            //       {"dId":"Device ID", "dName": "Device Name", "tLst": [
            //          {"tId":0, "vLst":[{"t":1, "v":"Video Ref ID"}] },
            //          {"tId":30, "vLst":[{"t":1, "v":"Video Ref ID"}] },
            //          {"tId":31, "vLst":[{"t":1, "v":"Video Ref ID"}] }
            //       ]},
            //     {"dId":"Second Device ID", "dName": "Second Device Name", "tLst": [
            //          {"tId":0, "vLst":[{"t":1, "v":"Video Ref ID"}] },
            //          {"tId":30, "vLst":[{"t":1, "v":"Video Ref ID"}] },
            //          {"tId":31, "vLst":[{"t":1, "v":"Video Ref ID"}] }
            //      ]}
            //   ]
            // }
            int count = 0;
            JsonDocument? deviceList;

            try
            {
                // Deserialize the device JSON string into a JSON document with document object model (DOM)
                deviceList = JsonDocument.Parse(deviceJson);
            }
            catch (JsonException ex)
            {
                m_logger.Error($"LiveViewSavedSession: Session ID = {SavedSessionId}, Error while parsing Json string - {ex.Message}");
                return -1;
            }

            // Get the device display topic list
            var dispTopic = deviceList.RootElement.GetProperty("dispTopic");
            // Non-numeric entries in dispTopic are skipped. The root must contain dispTopic and
            // devLst; these lookups sit outside the per-device try, so a missing one throws
            // KeyNotFoundException to the caller.
            foreach (var val in dispTopic.EnumerateArray())
            {
                if (val.ValueKind == JsonValueKind.Number)
                {
                    m_dispTopics.Add(val.GetInt32());
                }
            }
            if (m_dispTopics.Count == 0)
            {
                m_logger.Error($"LiveViewSavedSession: Session ID = {SavedSessionId}, Display Topics is not retrieved from database");
            }

            // Get the device list array name is devLst
            var devList = deviceList.RootElement.GetProperty("devLst");
            foreach (JsonElement dev in devList.EnumerateArray())
            {
                try
                {
                    // Get device ID property value
                    var dIdElement = dev.GetProperty("dId");
                    // dId is required: a missing one throws KeyNotFoundException and a non-string
                    // one InvalidOperationException, both caught below, skipping only this device.
                    string devId = dIdElement.GetString();

                    // Get device name property value
                    string devName = string.Empty;
                    if (dev.TryGetProperty("dName", out var dNameElement))
                    {
                        devName = dNameElement.GetString();
                    }

                    // Get device window view width property value
                    int wSiz = 120;
                    // wSiz is optional and defaults to 120, just as a missing dName defaults to an
                    // empty string.
                    if (dev.TryGetProperty("wSiz", out var wSizeElement))
                    {
                        wSiz = wSizeElement.GetInt32();
                    }
                    var device = new Device(devName, wSiz);

                    // Get the topic list array name is tLst
                    dIdElement = dev.GetProperty("tLst");
                    // tLst is required per device. The dIdElement variable is reused here and
                    // below for unrelated elements.
                    foreach (JsonElement topic in dIdElement.EnumerateArray())
                    {
                        // Get topic ID property value
                        dIdElement = topic.GetProperty("tId");
                        int tId = dIdElement.GetInt32();

                        // Both vLst and the lowercase spelling vlist are accepted; a topic with
                        // neither still gets an empty TopicWindow added to the device.
                        var topicwindow = new TopicWindow();

                        // Check if the topic value list exists then process its values array
                        if (topic.TryGetProperty("vLst", out var vLst) || topic.TryGetProperty("vlist", out vLst))
                        {
                            foreach (JsonElement value in vLst.EnumerateArray())
                            {
                                // Get topic value type property value - single value type
                                dIdElement = value.GetProperty("t");
                                // t is required on every value entry, unlike v, err and ls.
                                int stype = dIdElement.GetInt32();
                                object? sval = null;
                                // JsonArray contains multiple values
                                if (value.TryGetProperty("v", out var val))
                                {
                                    switch(val.ValueKind)
                                    {
                                        case JsonValueKind.Array:
                                        {
                                            // An array value is kept as the JsonElement itself
                                            // rather than converted.
                                            sval = val;
                                            break;
                                        }
                                        case JsonValueKind.String:
                                        {
                                            sval = val.GetString();
                                            break;
                                        }
                                        case JsonValueKind.Number:
                                        {
                                            // Try get the value as an int
                                            if (val.TryGetInt32(out int intVal))
                                            {
                                                // Numbers that fit an Int32 are stored as int;
                                                // others, such as 2.5 or 3000000000, fall through
                                                // and are stored as double.
                                                sval = intVal;
                                            }
                                            else if (val.TryGetDouble(out double doubleVal))
                                            {
                                                sval = doubleVal;
                                            }
                                            break;
                                        }
                                        default:
                                        {
                                            sval = null;
                                            break;
                                        }
                                    }
                                }
                                // Check if the error subelement exists then process it
                                object? sErr = null;
                                if (value.TryGetProperty("err", out var Errors))
                                {
                                    switch (Errors.ValueKind)
                                    {
                                        // Array or object error values are recognised but dropped,
                                        // leaving sErr null.
                                        case JsonValueKind.Array:
                                        case JsonValueKind.Object:
                                            {
                                                break;
                                            }
                                        case JsonValueKind.String:
                                            {
                                                sErr = Errors.GetString();
                                                break;
                                            }
                                        case JsonValueKind.Number:
                                            {
                                                // A numeric err must fit Int32; 1.5 makes GetInt32
                                                // throw FormatException, which the outer generic
                                                // catch logs and rethrows, ending the whole parse.
                                                sErr = Errors.GetInt32();
                                                break;
                                            }
                                        default:
                                            {
                                                sErr = null;
                                                break;
                                            }
                                    }
                                }
                                // Check if the latest update time GUID subelement exists then process it
                                Guid? gLastUpdate = null;
                                if (value.TryGetProperty("ls", out var timeGUID))
                                {
                                    switch (timeGUID.ValueKind)
                                    {
                                        case JsonValueKind.String:
                                            {
                                                // ls must be a GUID-format string; any other string
                                                // makes GetGuid throw FormatException, which is
                                                // likewise logged and rethrown.
                                                gLastUpdate = timeGUID.GetGuid();
                                                break;
                                            }
                                        default:
                                            {
                                                gLastUpdate = null;
                                                break;
                                            }
                                    }
                                }

                                // A value entry with none of v, err or ls is still added, with
                                // null for each.
                                topicwindow.Add(stype, sval, sErr, gLastUpdate);
                            }
                        }
                        device.Add(tId, topicwindow);
                    }
                    m_deviceCache.Add(devId, device);
                    count++;
                }
                catch (KeyNotFoundException ex)
                {
                    // Logged and skipped: the loop continues with the next device and count is not
                    // incremented.
                    m_logger.Error($"LiveViewSavedSession: Session ID = {SavedSessionId}, The property was not found in the JSON object - {ex.Message}");
                }
                catch (InvalidOperationException ex)
                {
                    m_logger.Error($"LiveViewSavedSession: Session ID = {SavedSessionId}, The property was found but could not be converted to a string - {ex.Message}");
                }
                catch (Exception ex)
                {
                    // Any other exception type aborts the loop, while devices already added stay
                    // in the cache.
                    m_logger.Error($"LiveViewSavedSession: Session ID = {SavedSessionId}, An unexpected error occurred: {ex.Message}");
                    throw;
                }
            }
            m_logger.Info($"LiveViewSavedSession: Session ID = {SavedSessionId}, parsed and added {count} devices");
            return count;
        }

        /// <summary>
        /// The format string escapes literal braces as {{ and }}, and json is inserted raw after
        /// sId, so it must be one or more comma-separated "name":value members, not a full object.
        /// For mode notify, style all,disp,all and session 7 the result starts {
        /// "typ":"Feed","mode":"notify" and ends "sId":7,&lt;json&gt; }. InvariantCulture keeps the
        /// formatting of the number independent of the current culture.
        /// </summary>
        private StringBuilder HeaderAndJson(string mode, string style, StringBuilder json)
        {
            StringBuilder sb = new StringBuilder();

            //static LiveFeed response header
            sb.AppendFormat(
                System.Globalization.CultureInfo.InvariantCulture,
                "{{ \"typ\":\"Feed\",\"mode\":\"{0}\",\"status\":\"ok\",\"state\":\"saved\",\"style\":\"{1}\",\"sId\":{2},{3} }}",
                mode,
                style,
                SavedSessionId,
                json);

            return sb;
        }

        public StringBuilder GetDevice(string mode, string dId, bool displayTopics, int latest)
        {
            StringBuilder sb = new StringBuilder();
            // An unknown device ID yields an empty builder with no header.
            if (m_deviceCache.ContainsKey(dId) == false)
            {
                return sb;
            }

            // The first part of style is the latest value itself when it is zero or negative and
            // all otherwise. For example, latest -5 with displayTopics true gives -5,disp,dev, and
            // latest 3 with displayTopics false gives all,all,dev.
            string style = latest <= 0 ? $"{latest}," : "all,";

            if (displayTopics)
            {
                style += "disp,dev";
            }
            else
            {
                style += "all,dev";
            }

            // create json array
            StringBuilder json = m_deviceCache.GetDevice(dId, displayTopics ? m_dispTopics : null, latest);
            return HeaderAndJson(mode, style, json);
        }

        /// <summary>
        /// Expects the root to be a JSON array of devices, each with dId and a tLst of objects
        /// holding tId and feed, unlike the root object with devLst that AddSession reads. Returns
        /// null if the text can't be parsed; otherwise returns the cache output wrapped with mode
        /// notify and style all,sdisp,dev.
        /// </summary>
        public string GetDeviceFeed(string devLst)
        {
            JsonDocument? deviceList;

            try
            {
                // Deserialize the device JSON string into a JSON document with document object model (DOM)
                deviceList = JsonDocument.Parse(devLst);
            }
            catch (Exception ex)
            {
                m_logger.Error($"LiveViewSavedSession: Session ID = {SavedSessionId}, Error while parsing Json string - {ex.Message}");
                return (null);
            }

            // Disposes the parsed document when the method returns.
            using var docScope = deviceList;
            // Tuple to store device ID and feed property value pair list for all the devices
            List<Tuple<string, List<int>>> isFeedList = new List<Tuple<string, List<int>>>();

            // Get the device list array
            var devList = deviceList.RootElement;
            // A root that isn't an array makes EnumerateArray throw InvalidOperationException
            // here, outside the per-device try, so it reaches the caller.
            foreach (JsonElement dev in devList.EnumerateArray())
            {
                try
                {
                    // Get device ID property value
                    string? devId = dev.GetProperty("dId").GetString();

                    // List of feed from single device
                    List<int> isFeedTopics = new List<int>();

                    // Get the topic list array name is tLst
                    foreach (JsonElement topic in dev.GetProperty("tLst").EnumerateArray())
                    {
                        // Get topic ID property value
                        int tId = topic.GetProperty("tId").GetInt32();

                        // feed property value
                        if (topic.GetProperty("feed").GetInt32() == 1) 
                        {
                            // Only feed equal to 1 selects a topic. feed is required on every
                            // topic, so one topic lacking it drops its whole device through the
                            // KeyNotFoundException catch, while a device whose topics all have
                            // feed 0 still enters the list with an empty topic list.
                            isFeedTopics.Add(tId);
                        }
                    }

                    // Add device ID and feed value pair list into IsFeedList
                    isFeedList.Add(new Tuple<string, List<int>>(devId, isFeedTopics));
                }
                catch (KeyNotFoundException ex)
                {
                    m_logger.Error($"LiveViewSavedSession: Session ID = {SavedSessionId}, The property was not found in the JSON object - {ex.Message}");
                }
                catch (InvalidOperationException ex)
                {
                    m_logger.Error($"LiveViewSavedSession: Session ID = {SavedSessionId}, The property was found but could not be converted to a string - {ex.Message}");
                }
                catch (Exception ex)
                {
                    m_logger.Error($"LiveViewSavedSession: Session ID = {SavedSessionId}, An unexpected error occurred: {ex.Message}");
                    throw;
                }
            }
            StringBuilder feed_devices = m_deviceCache.GetFeedDevices(isFeedList);
            return HeaderAndJson("notify", "all,sdisp,dev", feed_devices).ToString();
        }

        /// <summary>
        /// A timeSlice of zero or less is echoed at the start of the style, so -10 gives
        /// -10,disp,all, and any positive value gives all,disp,all. The current display-topic list
        /// and the same timeSlice are passed to the cache.
        /// </summary>
        public string GetDevicesDispTimeSlice(int timeSlice)
        {
            // create json array
            string style;

            if (timeSlice <= 0)
            {
                style = $"{timeSlice},disp,all";
            }
            else
            {
                style = "all,disp,all";
            }

            StringBuilder json = m_deviceCache.GetDevices(m_dispTopics, timeSlice);
            return HeaderAndJson("notify", style, json).ToString();
        }
    }
}
