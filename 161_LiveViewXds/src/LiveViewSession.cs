/*
 * Collects device lists for one LiveView session, either over a WebSocket connection or, with no
 * connection, as an API session whose async result is built from several responses. Each final
 * device-list response (status other than "more") counts toward the number set by
 * SetExpectedResponses, and the order of the two does not matter. When the count matches the
 * expected number, Report merges every collected device into one {"devLst":[...]} JSON string and
 * completes ApiTask with it. AddOffLineDevices can add more devices to the same list, and
 * everything touching the list or counters locks on the list itself.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Dratavo.Comm;

namespace LiveView.Xds
{
    /// <summary>
    /// 表示LiveView会话。
    /// </summary>
    internal sealed class LiveViewSession
    {
        /// <summary>
        /// 构造函数。需要传入<see cref="WebSocket"/>连接。
        /// </summary>
        public LiveViewSession(IConnection connection, int sessionId, string view, bool isSaved)
        {
            // This constructor leaves _expected and _task null, so SetExpectedResponses,
            // AddLandanixResponse and Report throw InvalidOperationException on such a session.
            WebSocket = connection ?? throw new ArgumentNullException(nameof(connection));
            SessionId = sessionId;
            View = view;
            IsSaved = isSaved;
        }

        /// <summary>
        /// API专用构造函数。
        /// 没有<see cref="WebSocket"/>连接。
        /// </summary>
        /// <param name="sessionId"></param>
        public LiveViewSession(int sessionId)
        {
            // WebSocket stays null here, which makes IsApiSession true; View is left null.
            SessionId = sessionId;
            _expected = new();
            _task = new();
        }

        /// <summary>
        /// 设置期待的异步响应数量。 <br/>
        /// 当期待异步响应数量和实际响应数量相同时，将<see cref="ApiTask"/>设置为合并后的结果。
        /// </summary>
        public void SetExpectedResponses(int count)
        {
            if (_expected is null)
                throw new InvalidOperationException();

            // Shares the lock with AddLandanixResponse, so the count and the acquired total are
            // compared without a response landing in between.
            lock (_expected)
            {
                _repeated = count;
                // Covers responses that arrived first, e.g. two final responses give _acquired 2,
                // then SetExpectedResponses(2) completes at once; a count of 0 with nothing
                // acquired completes with only the offline devices added so far.
                if (_acquired == count && !_done)
                    _task!.TrySetResult(Report());
            }
        }

        /// <summary>
        /// 添加离线设备。
        /// </summary>
        /// <param name="includeDevStatus">是否需要添加devStatus属性</param>
        public void AddOffLineDevices(string devLst, bool includeDevStatus = false)
        {
            if (devLst is null)
                throw new InvalidOperationException();

            // Input must be a JSON object whose "devLst" member is an array; any other shape
            // throws during parsing or the casts.
            var lst = JsonNode.Parse(devLst)!.AsObject()["devLst"]!.AsArray();
            lock (_expected!)
            {
                if (includeDevStatus)
                {
                    foreach (var dev in lst)
                    {
                        // Every offline device gets devStatus 0 before it is added, overwriting
                        // any devStatus it already had.
                        dev!["devStatus"] = 0;
                        _expected!.Add(dev);
                    }
                }
                else
                {
                    foreach (var dev in lst)
                        _expected!.Add(dev);
                }
            }
        }

        #region Methods
        /// <summary>
        /// 底层API的设备列表返回。
        /// </summary>
        public void AddLandanixResponse(string message)
        {
            if (_expected is null)
                throw new InvalidOperationException();

            // Report sets _done, so responses arriving after the result was produced are dropped.
            if (_done)
                return;

            var response = JsonSerializer.Deserialize<ApiFeedMessage>(message)!;
            lock (_expected!)
            {
                _expected.AddRange(response.DeviceList);
                // A "more" status (any letter case) marks a partial page: its devices are kept but
                // it does not count as a completed response.
                if (!"more".Equals(response.Status, StringComparison.OrdinalIgnoreCase))
                {
                    // Example: with the expected count at 3, the third final response raises
                    // _acquired to 3 and completes the task; TrySetResult ignores any later
                    // attempt.
                    if (++_acquired == _repeated)
                        _task!.TrySetResult(Report());
                }
            }
        }

        /// <summary>
        /// 将已收集的结果合并为JSON字符串，并标记异步过程结束。
        /// </summary>
        public string Report()
        {
            if (_expected is null)
                throw new InvalidOperationException();

            // Calls from SetExpectedResponses and AddLandanixResponse already hold this lock;
            // Monitor locks are reentrant, so the nested lock does not block.
            lock (_expected)
            {
                dynamic resultContainer = new ExpandoObject();
                // The ExpandoObject serializes as a dictionary, giving a single top-level "devLst"
                // property holding every collected device.
                resultContainer.devLst = _expected;

                // Set before returning, so calling Report directly also ends collection for later
                // responses.
                _done = true;
                return (string)JsonSerializer.Serialize(resultContainer);
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// LiveView的SessionId。
        /// </summary>
        public int SessionId { get; set; }

        /// <summary>
        /// Only the connection constructor sets this.
        /// </summary>
        public string View { get; set; }

        /// <summary>
        /// 是否为 SavedView 会话。
        /// </summary>
        public bool IsSaved { get; }

        /// <summary>
        /// 是否显示离线设备。
        /// </summary>
        public bool ShowOfflineDevices { get; set; }

        /// <summary>
        /// 最近的活动时间。
        /// </summary>
        public DateTime LastActivity { get; set; }

        /// <summary>
        /// 是否为 API 会话。API 会话没有 WebSocket 连接。
        /// </summary>
        public bool IsApiSession => WebSocket == null;

        /// <summary>
        /// 与之相关的 WebSocket 连接。
        /// </summary>
        public IConnection WebSocket { get; }

        /// <summary>
        /// 异步结果的集合。
        /// </summary>
        private readonly List<object?>? _expected;

        /// <summary>
        /// 异步事件的期待响应数。
        /// </summary>
        private int _repeated;

        /// <summary>
        /// 异步结果的集合已经被收集的响应数。
        /// </summary>
        private int _acquired;

        /// <summary>
        /// 异步过程是否已经结束。
        /// </summary>
        private bool _done;

        /// <summary>
        /// 需要同时获取多个异步请求的结果时，将该请求的响应/结果设定到<see cref="ApiTask"/>上，从而控制异步结束。
        /// </summary>
        private readonly TaskCompletionSource<string>? _task;

        /// <summary>
        /// 需要同时获取多个异步请求的结果时，将该请求的响应/结果设定到<see cref="ApiTask"/>上，从而控制异步结束。
        /// </summary>
        public Task<string> ApiTask => _task!.Task;
        #endregion

        #region Private Nested Class
        /// <summary>
        /// Shape of one device-list response: {"status": ..., "devLst": [...]}; devices are kept as
        /// untyped JSON values and re-serialized unchanged by Report.
        /// </summary>
        private class ApiFeedMessage
        {
            [JsonPropertyName("status")]
            public string? Status { get; set; }

            [JsonPropertyName("devLst")]
            public IEnumerable<object?> DeviceList { get; set; } = default!;
        }
        #endregion
    }
}
