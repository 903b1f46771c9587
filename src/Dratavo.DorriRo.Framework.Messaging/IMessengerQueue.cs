using System.Threading.Tasks;

namespace Dratavo.DorriRo.Framework.Messaging
{
    /// <summary>
    /// Holds messages until it is flushed.
    /// </summary>
    public interface IMessengerQueue
    {
        void Publish<T>(string name, T content);

        void Flush();

        Task FlushAsync();
    }
}
