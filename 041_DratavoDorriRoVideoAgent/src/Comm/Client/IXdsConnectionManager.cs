/*
 * Declares connection management with a start/stop lifecycle, lookup of an XdsConnectionContext
 * for an ICommConnection, and a boolean event for service connection changes.
 */
using System;

using Dratavo.Comm.Protocol;

namespace Dratavo.DorriRo.VideoAgent.Comm.Client
{
    public interface IXdsConnectionManager
    {
        void Start();
        void Stop();

        XdsConnectionContext GetConnection(ICommConnection connection);

        event EventHandler<bool> OnServiceConnectionChanged;
    }
}
