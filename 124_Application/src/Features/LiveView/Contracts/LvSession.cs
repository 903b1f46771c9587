/*
 * Per-session live-view state built from an LvStart request: subscribed topics, a pause flag and
 * the last pushed result per display topic. PushDisplayTopicResult gates updates: it accepts a
 * result only if it is the first for that topic, or if it both changes significantly and arrives
 * at least the topic's Frequency seconds after the stored one. Inject and Eject change Topics at
 * runtime and share a flag. The query methods filter that same list by frequency, display flag,
 * API origin or event type.
 */
using Application.Features.LiveView.Abstractions;
using Application.Features.LiveView.Contracts.Incoming;
using Application.Features.LiveView.Contracts.Outgoing;
using Application.Features.LiveView.Contracts.Primitives;

namespace Application.Features.LiveView.Contracts {
    public sealed class LvSession {
        public readonly bool IsApiCall;
        bool _alreadyContains;
        public SessionId SessionId {get;}

        public List<TopicIn> Topics {get;}
        /// <summary>
        /// Last accepted result per topic and the baseline for the next comparison; rejected
        /// results never replace it.
        /// </summary>
        private readonly Dictionary<TopicIdentifier, LiveViewResult> _displayTopicsStore = new Dictionary<TopicIdentifier, LiveViewResult>();

        
        private LvSession(SessionId id, List<TopicIn> topics, bool isApiCall = false) {
            SessionId = id;
            Topics = topics;

            IsApiCall = isApiCall;
        }

        public static LvSession FromLvStart(LvStart start) => new LvSession(start.SessionId, start.Topics, start.IsApiCall);
        
        public bool Paused {get;private set;}
        public void ToggleState() => Paused = !Paused;
        

        /// <summary>
        /// Identity is the session id alone, so sessions with equal ids are equal whatever their
        /// topics.
        /// </summary>
        public override int GetHashCode() => SessionId.Value;
            public override bool Equals(object? obj) => ((obj as LvSession))?.SessionId == SessionId;
        

        public bool PushDisplayTopicResult(TopicIdentifier id, LiveViewResult result) {
            
            if (!_displayTopicsStore.TryGetValue(id, out var prev)) {
                _displayTopicsStore[id] = result;
                return true;
            }

            // Throws if no entry in Topics yields this id.
            var topic = Topics.First(x => x.ToTopicIdentifier() == id);

            var condition = IsSignificantChange(topic, result, prev) && IsTimeToPush(topic, result, prev);
            
            if (condition) 
                _displayTopicsStore[id] = result;

            return condition;
            
        }

        private bool IsSignificantChange(TopicIn topic, LiveViewResult result, LiveViewResult prev) {
            SignificantChangeComparer cmp = new SignificantChangeComparer(topic);
            return cmp.Compare(result, prev);
        }


        private bool IsTimeToPush(TopicIn topic, LiveViewResult result, LiveViewResult prev) {
            // Example: stored at 10:00:00, new at 10:00:20, Frequency 30 gives 20 < 30, so the
            // result is rejected.
            return (result.CollectedAt - prev.CollectedAt).TotalSeconds >= topic.Frequency;
        }    

        public IEnumerable<TopicIdentifier> GetTopics() {
            var res = new List<TopicIdentifier>();

            res.AddRange(
                Topics
                .Where(x => x.Frequency > 0)
                .Select(x => x.ToTopicIdentifier())
            );
            

            return res.AsReadOnly();
        }



        public void Inject(TopicId id) {
            _alreadyContains = Topics.Any(x => x.TopicId == id);
            if (_alreadyContains)
                return;
            
            Topics.Add(new TopicIn { TopicId = id, Display = 1, Frequency = 30, SignificantChange = 5f });
            
        }

        public void Eject(TopicId id) {
            // Removal is skipped when the latest Inject found the id already present, so only a
            // topic that Inject added gets removed.
            if (_alreadyContains)
                return;
            _alreadyContains = false;
            Topics.RemoveAll(x => x.TopicId == id);
        }

        public IEnumerable<TopicIdentifier> GetDisplayTopics() {
            // API sessions get every topic, even those with zero frequency or display off.
            if (IsApiCall) 
                return Topics.Select(x => x.ToTopicIdentifier()).ToList();
                
            return Topics.Where(x => x.Frequency > 0 && x.Display == 1).Select(x => x.ToTopicIdentifier()).ToList();
        }
        
        /// <summary>
        /// Lazy: Topics is read when the result is enumerated, not when this is called.
        /// </summary>
        public IEnumerable<TopicIdentifier> GetEventTopics() {
            var dataTypes = Topics.Where(x => x.DataType == (int)DataTypeKind.Event);

            foreach (var topic in dataTypes) {
                yield return topic.ToTopicIdentifier();
            }
        }
    }
}
