/*
 * Declares a processor that takes a request with a byte range, returns string content and writes
 * content asynchronously.
 */
using System.Net;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.Tunnel.Service
{
    internal interface IHttpResponseProcessor
    {
        void Close();

        string GetContent();

        bool Process(HttpListenerRequest request, byte[] buffer, int offset, int count);

        Task WriteContentAsync(string content);
    }
}
