/*
 * Holds a saved LiveView session built from client JSON and renders parts of it back as Feed
 * notification messages. The constructor parses the display topic list and the device list into a
 * device cache. Each query method then picks a style string, asks the cache for a device-list
 * fragment and wraps it with the session id in one JSON envelope through BuildMessage. Malformed
 * top-level JSON leaves the cache empty. A device with a missing property or a wrong value kind is
 * logged and skipped, while other errors are rethrown.
 */
using log4net;
using System.Globalization;
using System.Text;
using System.Text.Json;

using static LiveView.Xds.SavedSession.DeviceCache;

namespace LiveView.Xds
{
    public class LiveViewSavedSession
    {
        private readonly ILog Logger;
        /// <summary>
        /// Topic filter handed to the cache by GetDevice and GetDevicesDispTimeSlice; seeded with 0
        /// and 30, then extended from dispTopic.
        /// </summary>
        private readonly List<int> topics;
        private readonly SavedSession.DeviceCache devices;

        public int SavedSessionId { get; }
        /// <summary>
        /// Accepts formatted json string from client app and parses it into device dictionary
        /// </summary>
        /// <param name="savedSessionId">saved session identifier</param>
        /// <param name="deviceJson">list of devices in json string</param>
        public LiveViewSavedSession(int savedSessionId, string deviceJson, ILog logger)
        {
            Logger = logger;
            SavedSessionId = savedSessionId;
            devices = new SavedSession.DeviceCache();
            topics = new List<int>() { 0, 30 };

            // Parse fills topics and devices; a missing dispTopic or devLst property throws
            // KeyNotFoundException out of the constructor, because those lookups sit outside any
            // try.
            Parse(deviceJson);       
        }

        public StringBuilder GetDevice(string mode, string dId, bool displayTopics, int latest)
        {
            var result = new StringBuilder();

            // An unknown device id yields an empty builder with no envelope at all.
            if (!devices.ContainsKey(dId))
            {
                return result;
            }
             
            // The style has three comma-separated parts: a latest part, the topic mode and the
            // list kind. For example latest 0 with displayTopics true gives "0,disp,dev", and
            // latest 5 with displayTopics false gives "all,all,dev".
            string devLstFormat;
            if (latest <= 0)
            {
                devLstFormat = $"{latest},";
            }
            else
            {
                devLstFormat = "all,";
            }

            //Add style
            if (displayTopics)
            {
                devLstFormat += "disp,dev";
            }
            else
            {
                devLstFormat += "all,dev";
            }

            return BuildMessage(mode, devLstFormat, devices.GetDevice(dId, displayTopics ? this.topics : null, latest));
        }

        /// <summary>
        /// Reads a client array of devices, each with a tLst of tId/feed entries, and keeps only
        /// topic ids whose feed equals 1. For example
        /// [{"dId":"a","tLst":[{"tId":3,"feed":1},{"tId":4,"feed":0}]}] yields ("a", [3]). Returns
        /// null when the text is not valid JSON.
        /// </summary>
        public string GetDeviceFeed(string devLst)
        {
            JsonDocument doc;
            try
            {
                doc = JsonDocument.Parse(devLst);
            }
            catch (Exception ex)
            {
                Logger.Error($"LiveViewSavedSession: Session ID = {SavedSessionId}, Error while parsing Json string - {ex.Message}");
                return null;       
            }

            // The using declaration disposes the parsed document when the method returns; the feed
            // list holds only copied strings and ints, so nothing refers to it afterwards.
            using var docScope = doc;
            var devicesTopicsFeed = new List<Tuple<string, List<int>>>();


            // Loop through each element in the array
            foreach (var element in doc.RootElement.EnumerateArray())
            {
                // Access properties of each element
                try
                {
                    string dId = element.GetProperty("dId").GetString();
                    List<int> trefs = new List<int>();
                    // A missing dId, tLst, tId or feed, or a value of the wrong JSON kind, is
                    // caught below: that device is logged and skipped and the others stay in the
                    // result.
                    foreach (var localvLst in element.GetProperty("tLst").EnumerateArray())
                    {
                        // Retrieve tId
                        var tId = localvLst.GetProperty("tId").GetInt32();
                        if (localvLst.GetProperty("feed").GetInt32() == 1)                       
                            trefs.Add(tId);
                    }
                    devicesTopicsFeed.Add(new Tuple<string, List<int>>(dId, trefs));
                }               
                catch (KeyNotFoundException ex)
                {
                    Logger.Error($"LiveViewSavedSession: Session ID = {SavedSessionId}, The property was not found in the JSON object - {ex.Message}");
                }
                catch (InvalidOperationException ex)
                {
                    Logger.Error($"LiveViewSavedSession: Session ID = {SavedSessionId}, The property was found but could not be converted to a string - {ex.Message}");
                }
                catch (Exception ex)
                {
                    Logger.Error($"LiveViewSavedSession: Session ID = {SavedSessionId}, An unexpected error occurred: {ex.Message}");
                    // Any other exception is logged and rethrown, aborting the whole feed request
                    // rather than skipping one device.
                    throw;
                }
            }

            // The cache builds the device fragment from the collected pairs of device id and fed
            // topic ids.
            return BuildMessage("notify", $"all,sdisp,dev", devices.GetFeedDevices(devicesTopicsFeed)).ToString();
        }

        /// <summary>
        /// Builds a notification for all devices using the display topics. A non-positive slice is
        /// written into the style, so -10 gives "-10,disp,all", while any positive slice gives
        /// "all,disp,all". The slice itself goes to the cache either way.
        /// </summary>
        public string GetDevicesDispTimeSlice(int timeSlice)
        {
            string devLstFormat;
            if (timeSlice <= 0)
            {
                devLstFormat = $"{timeSlice},disp,all";
            }
            else
            {
                devLstFormat = "all,disp,all";
            }

            return BuildMessage("notify", $"{devLstFormat}", devices.GetDevices(this.topics, timeSlice)).ToString();
        }

        /// <summary>
        /// Expects an object with a dispTopic array and a devLst array; each device has dId,
        /// optional dName and wSiz, and a tLst of topics holding timestamped value entries.
        /// </summary>
        private void Parse(string json)
        {
            int devCount = 0;

            JsonDocument doc;
            try
            {
                doc = JsonDocument.Parse(json);              
            }
            catch (JsonException ex)
            {
                Logger.Error($"LiveViewSavedSession: Session ID = {SavedSessionId}, Error while parsing Json string - {ex.Message}");
                // On malformed JSON the session keeps only the seeded topics and no devices, and
                // the constructor still succeeds.
                return;
            }
            // Loop through each element in the array, to get topics that we want to display
            foreach (var element in doc.RootElement.GetProperty("dispTopic").EnumerateArray())
            {
                // Non-numeric entries in dispTopic are ignored rather than rejected.
                if (element.ValueKind == JsonValueKind.Number)
                {
                    this.topics.Add(element.GetInt32());
                }
            }

            if (this.topics.Count == 0)
            {
                Logger.Error($"LiveViewSavedSession: Session ID = {SavedSessionId}, Display Topics is not retrieved from database");
            }

            // Loop through each element in the array, to get devices
            foreach (var element in doc.RootElement.GetProperty("devLst").EnumerateArray())
            {
                // Access properties of each element
                try
                {
                    var dId = element.GetProperty("dId").GetString();
                    string dName = "";
                    if (element.TryGetProperty("dName", out var v1))
                        dName = v1.GetString();

                    // Without wSiz the device gets a window size of 120; without dName it gets an
                    // empty name.
                    int wSiz = 120;
                    if (element.TryGetProperty("wSiz", out var v2))
                        wSiz = v2.GetInt32();

                    var device = new SavedSession.Device(dName, wSiz);

                    foreach (var localvLst in element.GetProperty("tLst").EnumerateArray())
                    {
                        // Retrieve tId
                        var tId = localvLst.GetProperty("tId").GetInt32();
                        var Topic = new SavedSession.TopicWindow();
                        // Both the vLst and vlist spellings are accepted; a topic with neither is
                        // still added, with an empty window.
                        if (localvLst.TryGetProperty("vLst", out var localvLstElements) || localvLst.TryGetProperty("vlist", out localvLstElements))
                        {
                            // Loop through nested array under "vLst"
                            foreach (var nestedElement in localvLstElements.EnumerateArray())
                            {
                                // Each value entry needs an integer t; a missing t throws
                                // KeyNotFoundException and skips the whole device.
                                var nested_t = nestedElement.GetProperty("t").GetInt32();

                                object nested_v = null;
                                if (nestedElement.TryGetProperty("v", out var v))
                                {
                                    // Arrays are kept as the JsonElement itself. Numbers become
                                    // int when they fit and double otherwise, so 7 becomes int 7
                                    // and 2.5 stays 2.5. Booleans and objects leave the value
                                    // null.
                                    switch (v.ValueKind)
                                    {
                                        case JsonValueKind.Array:
                                            nested_v = v;
                                            break;
                                        case JsonValueKind.String:
                                            nested_v = v.GetString();
                                            break;
                                        case JsonValueKind.Number:
                                            if (v.TryGetInt32(out int i))
                                                nested_v = i;
                                            else if (v.TryGetDouble(out double d))
                                                nested_v = d;
                                            break;
                                        case JsonValueKind.Undefined:
                                        case JsonValueKind.Null:
                                            nested_v = null;
                                            break;
                                    }
                                }
                                object nested_err = null;
                                if (nestedElement.TryGetProperty("err", out var err))
                                {
                                    // Error objects and arrays are dropped. A numeric err must be
                                    // an integer: GetInt32 on a value such as 1.5 throws
                                    // FormatException, which the generic catch rethrows.
                                    switch (err.ValueKind)
                                    {
                                        case JsonValueKind.Object:
                                        case JsonValueKind.Array:
                                            break;
                                        case JsonValueKind.String:
                                            nested_err = err.GetString();
                                            break;
                                        case JsonValueKind.Number:
                                            nested_err = err.GetInt32();
                                            break;
                                        case JsonValueKind.Undefined:
                                        case JsonValueKind.Null:
                                            nested_err = null;
                                            break;
                                    }
                                }


                                Guid? nested_gId = null;
                                if (nestedElement.TryGetProperty("ls", out var gId))
                                {
                                    // A string ls is parsed as a Guid; a string that is not a
                                    // valid Guid throws FormatException, which aborts parsing.
                                    // Other value kinds leave it null.
                                    switch (gId.ValueKind)
                                    {                                           
                                        case JsonValueKind.String:
                                            nested_gId = gId.GetGuid();
                                            break;                                            
                                        case JsonValueKind.Undefined:
                                        case JsonValueKind.Null:
                                            nested_gId = null;
                                            break;
                                    }
                                }
                                Topic.Add(nested_t, nested_v, nested_err, nested_gId);
                            }
                        }

                        device.Add(tId, Topic);
                    }

                    // Only fully parsed devices reach the cache and the count that is logged at
                    // the end.
                    devices.Add(dId, device);
                    devCount++;
                }
                catch (KeyNotFoundException ex)
                {
                    // A missing required property skips this device, and parsing continues with
                    // the next one.
                    Logger.Error($"LiveViewSavedSession: Session ID = {SavedSessionId}, The property was not found in the JSON object - {ex.Message}");
                }
                catch (InvalidOperationException ex)
                {
                    // A wrong value kind, such as a string where an int is expected, also skips
                    // just this device.
                    Logger.Error($"LiveViewSavedSession: Session ID = {SavedSessionId}, The property was found but could not be converted to a string - {ex.Message}");
                }
                catch (Exception ex)
                {
                    Logger.Error($"LiveViewSavedSession: Session ID = {SavedSessionId}, An unexpected error occurred: {ex.Message}");
                    // Other failures propagate out of the constructor after logging, so no session
                    // object is created.
                    throw;
                }
            }
            Logger.Info($"LiveViewSavedSession: Session ID = {SavedSessionId}, parsed and added {devCount} devices");
        }

        // Message Example: { "typ":"Feed", "mode":"req", "status":"ok", "state":"saved", "style":"", "sId":sId, devLst :[] }
        private StringBuilder BuildMessage(string mode, string style, StringBuilder devLst)
        {
            var message = new StringBuilder();
            // Doubled braces are literal braces in AppendFormat. mode and style are placed between
            // quotes without escaping, and devLst is inserted verbatim after sId, so it must
            // already be valid JSON member text. InvariantCulture keeps the session id free of
            // culture-specific formatting.
            message.AppendFormat(CultureInfo.InvariantCulture, "{{ \"typ\":\"Feed\",\"mode\":\"{0}\",\"status\":\"ok\",\"state\":\"saved\",\"style\":\"{1}\",\"sId\":{2},{3} }}", mode, style, SavedSessionId, devLst);

            return message;
        }
    }
}
