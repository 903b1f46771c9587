using System.Dynamic;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Dratavo.Comm;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds;

internal sealed class LiveViewSession
{
    private readonly List<dynamic> res;

    private int responseCount;
    private int responseReceived;

    private bool reported;

    private TaskCompletionSource<string> tcs;

    public IConnection WebSocket { get; }

    public int SessionId { get; set; }

    public string View { get; set; }

    public bool IsSaved { get; }

    public bool ShowOfflineDevices { get; set; }

    public DateTime LastActivity { get; set; }

    /// <summary>
    /// An API Session is one that does not have a websocket connection
    /// and it's response is generated directly by the LVS.
    /// </summary>
    public bool IsApiSession => this.WebSocket == null;

    /// <summary>
    /// The task that will return the response of the API request.
    /// </summary>
    public Task<string> ApiTask => this.tcs.Task;

    /// <summary>
    /// Constructor used for Regular websocket session create/update.
    /// </summary>
    public LiveViewSession(
        IConnection connection,
        int sessionId,
        string view,
        bool isSaved
    )
    {
        if (connection == null)
        {
            throw new ArgumentNullException(nameof(connection));
        }

        this.WebSocket = connection;
        this.SessionId = sessionId;
        this.View = view;
        this.IsSaved = isSaved;
    }

    /// <summary>
    /// Constructor used for API call.
    /// </summary>
    public LiveViewSession(int sessionId)
    {
        this.SessionId = sessionId;

        this.res = new List<dynamic>();

        this.tcs = new TaskCompletionSource<string>();
    }

    /// <summary>
    /// Set how many responses will be expected before we can generate a report. If all
    /// responses have already been received, the report is generated.
    /// </summary>
    public void SetExpectedResponses(int count)
    {
        if (this.res == null)
        {
            throw new InvalidOperationException();
        }

        lock (this.res)
        {
            this.responseCount = count;
            if (this.responseReceived == count && !this.reported)
            {
                this.tcs.TrySetResult(this.Report());
            }
        }
    }

    /// <summary>
    /// Adds a list of offline devices.
    /// </summary>
    /// <param name="devLst">An array of offline devices.</param>
    /// <param name="includeDevStatus">Whether the status of each device is set to 0.</param>
    public void AddOffLineDevices(string devLst, bool includeDevStatus = false)
    {
        if (devLst == null)
        {
            throw new InvalidOperationException();
        }

        var deviceList = JsonNode.Parse(devLst).AsObject()["devLst"].AsArray();

        lock (this.res)
        {
            if (includeDevStatus)
            {
                foreach (dynamic dev in deviceList)
                {
                    dev["devStatus"] = 0;
                    this.res.Add(dev);
                }
            }
            else
            {
                foreach (dynamic dev in deviceList)
                {
                    this.res.Add(dev);
                }
            }
        }
    }

    /// <summary>
    /// Store an incoming package.
    /// </summary>
    public void AddLandanixResponse(string message)
    {
        if (this.res == null)
        {
            throw new InvalidOperationException();
        }

        if (this.reported)
        {
            return;
        }

        ApiFeedMessage deserialized = JsonSerializer.Deserialize<ApiFeedMessage>(message);

        lock (this.res)
        {
            this.res.AddRange(deserialized.DeviceList);

            if (!"more".Equals(deserialized.Status, StringComparison.OrdinalIgnoreCase)
                && ++this.responseReceived == this.responseCount)
            {
                this.tcs.TrySetResult(this.Report());
            }
        }
    }

    /// <summary>
    /// Return the aggregated payloads as a json string.
    /// </summary>
    public string Report()
    {
        if (this.res == null)
        {
            throw new InvalidOperationException();
        }

        lock (this.res)
        {
            dynamic report = new ExpandoObject();
            report.devLst = this.res;
            this.reported = true;

            return JsonSerializer.Serialize(report);
        }
    }
    
    /// <summary>
    /// Class to match LVS payload (json).
    /// </summary>
    private class ApiFeedMessage
    {
        [JsonPropertyName("status")]
        public string Status { get; set; }

        [JsonPropertyName("devLst")]
        public IEnumerable<dynamic> DeviceList { get; set; }
    }
}
