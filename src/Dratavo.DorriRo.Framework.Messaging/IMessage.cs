using System;

namespace Dratavo.DorriRo.Framework.Messaging
{
    /// <summary>
    /// A message as its handlers see it.
    /// </summary>
    public interface IMessage
    {
        Guid Id { get; }

        string Name { get; }

        object Content { get; }
    }

    /// <summary>
    /// A message whose content has the type its subscriber asked for.
    /// </summary>
    public interface IMessage<T> : IMessage
    {
        T TypedContent { get; }
    }
}
