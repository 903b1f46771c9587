using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.Framework.Messaging
{
    /// <summary>
    /// Keeps messages in the order they were queued and publishes them one after the other.
    /// </summary>
    public class MessengerQueue : IMessengerQueue
    {
        private readonly List<Func<Task>> _messages = new List<Func<Task>>();

        public MessengerQueue(IMessenger messenger, IMessengerQueue parent)
        {
            Messenger = messenger ?? throw new ArgumentNullException(nameof(messenger));
            Parent = parent;
        }

        private IMessenger Messenger { get; }

        private IMessengerQueue Parent { get; }

        public void Publish<T>(string name, T content)
        {
            lock (_messages)
            {
                _messages.Add(() =>
                {
                    if (Parent == null)
                    {
                        return Messenger.PublishAsync(name, content);
                    }

                    Parent.Publish(name, content);
                    return Task.CompletedTask;
                });
            }
        }

        public void Flush()
        {
            FlushAsync().GetAwaiter().GetResult();
        }

        public async Task FlushAsync()
        {
            Func<Task>[] messages;
            lock (_messages)
            {
                messages = _messages.ToArray();
                _messages.Clear();
            }

            foreach (var message in messages)
            {
                await message().ConfigureAwait(false);
            }
        }
    }
}
