// Stand-in for Prism's event aggregator (Prism is not served): one event object per event type, whose
// subscribers are called on the publishing thread, each only when its filter (if any) accepts the payload.
using System;
using System.Collections.Generic;

namespace Prism.Events
{
    public enum ThreadOption
    {
        PublisherThread
    }

    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : class, new();
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, object> events = new Dictionary<Type, object>();

        public TEventType GetEvent<TEventType>() where TEventType : class, new()
        {
            lock (this.events)
            {
                if (!this.events.TryGetValue(typeof(TEventType), out object existing))
                {
                    existing = new TEventType();
                    this.events.Add(typeof(TEventType), existing);
                }

                return (TEventType)existing;
            }
        }
    }

    public class PubSubEvent<TPayload>
    {
        private readonly List<(Action<TPayload> Action, Predicate<TPayload> Filter)> subscriptions =
            new List<(Action<TPayload> Action, Predicate<TPayload> Filter)>();

        public void Subscribe(Action<TPayload> action)
        {
            this.Subscribe(action, ThreadOption.PublisherThread, false, null);
        }

        /// <summary>
        /// Subscribers are always held by a strong reference until unsubscribed, whatever
        /// <paramref name="keepSubscriberReferenceAlive"/> says.
        /// </summary>
        public void Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive, Predicate<TPayload> filter)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            lock (this.subscriptions)
            {
                this.subscriptions.Add((action, filter));
            }
        }

        public void Unsubscribe(Action<TPayload> subscriber)
        {
            lock (this.subscriptions)
            {
                this.subscriptions.RemoveAll(s => s.Action == subscriber);
            }
        }

        public void Publish(TPayload payload)
        {
            (Action<TPayload> Action, Predicate<TPayload> Filter)[] current;
            lock (this.subscriptions)
            {
                current = this.subscriptions.ToArray();
            }

            foreach (var subscription in current)
            {
                if (subscription.Filter == null || subscription.Filter(payload))
                {
                    subscription.Action(payload);
                }
            }
        }
    }
}
