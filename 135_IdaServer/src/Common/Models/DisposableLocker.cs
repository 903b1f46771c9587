/*
 * Holds a Monitor lock on the given object from construction until the first Dispose, so a using
 * block scopes it; later Dispose calls do nothing.
 */
using System;
using System.Threading;

namespace Ida.Server.Common.Models;

internal class DisposableLocker : IDisposable
{
    private readonly object _assetLocker;
    private bool _Disposed = false;

    public DisposableLocker(object locker)
    {
        Monitor.Enter(locker);
        _assetLocker = locker;
    }

    public void Dispose()
    {
        if (_Disposed)
        {
            return;
        }
        _Disposed = true;

        Monitor.Exit(_assetLocker);
    }
}
