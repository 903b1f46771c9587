/*
 * Wraps one CancellationTokenSource so callers share its token, cancel it asynchronously with
 * Cancel, and dispose it when the lifetime ends.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using PRIDARA.WinUI.Helpers;
using PRIDARA.WinUI.Utils;

namespace PRIDARA.WinUI.Services;

internal class CustomApplicationLifetime : IDisposable
{
    private readonly CancellationTokenSource _cts = new();

    public CancellationToken Token => _cts.Token;

    public void Start()
    {
        // TryReset returns false, ignored here, when the source was already canceled.
        _cts.TryReset();
    }

    public async Task Cancel()
    {
        await _cts.CancelAsync();
    }

    #region Disposable

    public void Dispose()
    {
        ((IDisposable)_cts).Dispose();
    }

    #endregion Disposable
}
